/*
 * Starts the program. After a one-second pause it ends one process when more than one shares this
 * process's name. If the file at Constants.cfgPath exists, it loads that file into the 환경설정변수
 * singleton and runs Form1; otherwise it runs the 환경설정 dialog first and opens Form1 only if that
 * dialog closes with OK. Credentials in the file are DES-decrypted with Constants.DES_KEY, the key
 * that dialog encrypts them with.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Net.Http;
using System.Threading;
using System.Windows.Forms;
using Suprema;

namespace BSControl
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // Any failure below, such as a missing key, a malformed line or a decryption error,
            // lands in the catch, which shows only the message; Form1 is then never run.
            try
            {
                Thread.Sleep(1000);
                Process[] processesByName = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName.ToUpper());
                // With two or more matches, only the first element of the returned array is ended.
                if (processesByName.Length > 1)
                {
                    processesByName[0].Kill();
                }
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                DES des = new DES(Constants.DES_KEY);
                if (File.Exists(Constants.cfgPath))
                {
                    // Each non-blank line is split at its first '=' only, so a value may itself
                    // contain '='; "매장코드 = 0001" gives key "매장코드" and value "0001" after the end
                    // and start trims. A non-blank line without '=' throws on parts[1], and a
                    // repeated key throws in ToDictionary.
                    Dictionary<string, string> dictionary = File
                        .ReadLines(Constants.cfgPath)
                        .Where(line => !string.IsNullOrWhiteSpace(line))
                        .Select(line => line.Split(new[] { '=' }, 2))
                        .ToDictionary(parts => parts[0].TrimEnd(), parts => parts[1].TrimStart());

                    // Every key read below must be present, or the indexer throws
                    // KeyNotFoundException and startup stops at the catch.
                    환경설정변수.getInstance().매장코드 = dictionary["매장코드"];
                    환경설정변수.getInstance().서버아이피 = dictionary["서버아이피"];
                    환경설정변수.getInstance().서버접속아이디 = des.result(DES.DesType.Decrypt, dictionary["서버접속아이디"]);
                    환경설정변수.getInstance().서버접속비번 = des.result(DES.DesType.Decrypt, dictionary["서버접속비번"]);
                    환경설정변수.getInstance().KIOSK서버아이피 = dictionary["KIOSK서버아이피"];
                    환경설정변수.getInstance().KIOSK디비명 = dictionary["KIOSK디비명"];
                    환경설정변수.getInstance().KIOSK디비서버아이피 = dictionary["KIOSK디비서버아이피"];
                    환경설정변수.getInstance().KIOSK디비접속아이디 = des.result(DES.DesType.Decrypt, dictionary["KIOSK디비접속아이디"]);
                    환경설정변수.getInstance().KIOSK디비접속비번 = des.result(DES.DesType.Decrypt, dictionary["KIOSK디비접속비번"]);
                    환경설정변수.getInstance().프로그램종류 = dictionary["프로그램종류"];
                    환경설정변수.getInstance().페이스등록디바이스 = dictionary["페이스등록디바이스"];

                    // The list holds '|'-separated entries of four comma-separated fields, as
                    // written by 환경설정; "A,1,R,0|B,2,S,1" fills index 0 with A, 1, R, 0 and index 1
                    // with B, 2, S, 1. When the value is empty, the four arrays stay null.
                    if (dictionary["디바이스리스트"].Length > 0)
                    {
                        var list = dictionary["디바이스리스트"].Split(new[] { '|' });
                        환경설정변수.getInstance().디바이스리스트 = new string[list.Length];
                        환경설정변수.getInstance().게이트리스트 = new string[list.Length];
                        환경설정변수.getInstance().릴레이리스트 = new string[list.Length];
                        환경설정변수.getInstance().남녀리스트 = new string[list.Length];

                        for (int i = 0; i < list.Length; i++)
                        {
                            // An empty entry, or one without exactly four fields, leaves null at
                            // its index, so the four arrays keep equal length and stay aligned by
                            // index.
                            if (list[i].Length > 0)
                            {
                                var item = list[i].Split(new[] { ',' });
                                if (item.Length == 4)
                                {
                                    환경설정변수.getInstance().디바이스리스트[i] = item[0].Trim();
                                    환경설정변수.getInstance().게이트리스트[i] = item[1].Trim();
                                    환경설정변수.getInstance().릴레이리스트[i] = item[2].Trim();
                                    환경설정변수.getInstance().남녀리스트[i] = item[3].Trim();
                                }
                            }
                        }
                    }

                    Application.Run(new Form1());
                }
                else
                {
                    // With no settings file, the dialog runs as the main form; its 확인 button
                    // writes the file and sets OK, so the next start takes the branch above.
                    환경설정 env = new 환경설정();
                    Application.Run(env);
                    if (env.DialogResult == DialogResult.OK)
                    {
                        Form1 form = new Form1();
                        form.ShowDialog();
                        form.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }

    /// <summary>
    /// Single shared holder of the settings; Main and the 환경설정 dialog write its public fields, and
    /// the credential fields hold decrypted text.
    /// </summary>
    internal class 환경설정변수
    {
        private static 환경설정변수 m_환경설정변수 = new 환경설정변수();
        //매장코드
        public string 매장코드 = "";
        //바이오스타서버아이피
        public string 서버아이피 = "";
        //바이오스타서버접속아디
        public string 서버접속아이디 = "";
        //바이오스타서버접속비번
        public string 서버접속비번 = "";
        //kiosk서버아이피
        public string KIOSK서버아이피 = "";
        //kiosk sql서버 db명
        public string KIOSK디비명 = "";
        //sql서버아이피
        public string KIOSK디비서버아이피 = "";
        //db접속아디
        public string KIOSK디비접속아이디 = "";
        //db접속비번
        public string KIOSK디비접속비번 = "";
        //바이오인증 프로그램 종류
        // 0 => kiosk용
        // 1 => 관리자용
        public string 프로그램종류 = "";

        //TCP포트
        public Int32 KIOSKTCP포트 = 4501;

        public TcpClient mTcpClient;

        //페이스등록디비아이스
        public string 페이스등록디바이스 = "";
        //디바이스 리스트
        public string[] 디바이스리스트;
        //게이트 리스트
        public string[] 게이트리스트;
        //릴레이 리스트
        public string[] 릴레이리스트;
        //남녀리스트
        public string[] 남녀리스트;

        private 환경설정변수() { }
        public static 환경설정변수 getInstance()
        {
            return m_환경설정변수;
        }
    }
}
