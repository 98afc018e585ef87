/*
 * Settings dialog that saves what the user types. 확인 writes one "key = value" line per setting to
 * Constants.cfgPath, DES-encrypting the two BioStar and two database credentials with
 * Constants.DES_KEY, then copies the plain values into the 환경설정변수 singleton and closes with OK.
 * Main reads that file on later starts using the same key names and the same device-list parsing,
 * so a key renamed here must also be renamed there. Cancel closes with Cancel, after which Main
 * does not open Form1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace BSControl
{
    public class 환경설정 : Form
    {
        private IContainer components;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private TextBox 서버아이피박스;
        private TextBox 서버접속아이디박스;
        private TextBox 서버접속비번박스;
        private TextBox DB접속비번박스;
        private TextBox DB접속아이디박스;
        private TextBox DB서버아이피박스;
        private TextBox DB명박스;
        private Button 확인버튼;
        private Button 취소버튼;
        private TextBox 매장코드박스;
        private Label label8;
        private TextBox KIOSK서버아이피박스;
        private Label label9;
        private Label label10;
        private ComboBox 프로그램종류콤보;
        private Label label11;
        private TextBox 디바이스박스;
        private Label label12;
        private TextBox 디바이스리스트박스;
        private Label label13;
        private Label label14;

        public 환경설정()
        {
            InitializeComponent();

            // Selecting index 0 keeps SelectedIndex from being -1, so 프로그램종류 is saved as 0 (키오스크용)
            // or 1 (관리자용).
            프로그램종류콤보.SelectedIndex = 0;
        }

        private void 확인버튼_Click(object sender, EventArgs e)
        {
            DES des = new DES(Constants.DES_KEY);

            // The writer replaces any existing file; the spaces around '=' are trimmed off again
            // by Main's parser.
            using (StreamWriter writer = new StreamWriter(Constants.cfgPath))
            {
                writer.WriteLine("{0} = {1}", "매장코드", 매장코드박스.Text);
                writer.WriteLine("{0} = {1}", "서버아이피", 서버아이피박스.Text);

                // Only the file gets the encrypted text; the singleton below receives the plain
                // text, matching what Main holds after decrypting.
                string encryptedServerId = des.result(DES.DesType.Encrypt, 서버접속아이디박스.Text);
                writer.WriteLine("{0} = {1}", "서버접속아이디", encryptedServerId);

                string encryptedServerPassword = des.result(DES.DesType.Encrypt, 서버접속비번박스.Text);
                writer.WriteLine("{0} = {1}", "서버접속비번", encryptedServerPassword);

                writer.WriteLine("{0} = {1}", "KIOSK서버아이피", KIOSK서버아이피박스.Text);
                writer.WriteLine("{0} = {1}", "KIOSK디비명", DB명박스.Text);
                writer.WriteLine("{0} = {1}", "KIOSK디비서버아이피", DB서버아이피박스.Text);

                encryptedServerId = des.result(DES.DesType.Encrypt, DB접속아이디박스.Text);
                writer.WriteLine("{0} = {1}", "KIOSK디비접속아이디", encryptedServerId);

                encryptedServerPassword = des.result(DES.DesType.Encrypt, DB접속비번박스.Text);
                writer.WriteLine("{0} = {1}", "KIOSK디비접속비번", encryptedServerPassword);

                writer.WriteLine("{0} = {1}", "프로그램종류", 프로그램종류콤보.SelectedIndex);

                writer.WriteLine("{0} = {1}", "페이스등록디바이스", 디바이스박스.Text);
                // Lines of the multi-line box are joined with '|' so the list fits on one line,
                // and Main splits it on '|' again.
                writer.WriteLine("{0} = {1}", "디바이스리스트", 디바이스리스트박스.Text.Replace(Environment.NewLine, "|"));

                환경설정변수.getInstance().매장코드 = 매장코드박스.Text;
                환경설정변수.getInstance().서버아이피 = 서버아이피박스.Text;

                환경설정변수.getInstance().서버접속아이디 = 서버접속아이디박스.Text;
                환경설정변수.getInstance().서버접속비번 = 서버접속비번박스.Text;

                환경설정변수.getInstance().KIOSK서버아이피 = KIOSK서버아이피박스.Text;
                환경설정변수.getInstance().KIOSK디비명 = DB명박스.Text;
                환경설정변수.getInstance().KIOSK디비서버아이피 = DB서버아이피박스.Text;

                환경설정변수.getInstance().KIOSK디비접속아이디 = DB접속아이디박스.Text;
                환경설정변수.getInstance().KIOSK디비접속비번 = DB접속비번박스.Text;

                환경설정변수.getInstance().프로그램종류 = 프로그램종류콤보.SelectedIndex.ToString();

                환경설정변수.getInstance().페이스등록디바이스 = 디바이스박스.Text;

                // Parses the list the same way Main does: "A,1,R,0" and "B,2,S,1" on two lines
                // become "A,1,R,0|B,2,S,1", filling indexes 0 and 1. A trailing newline adds an
                // empty last entry that stays null. With an empty box, the four arrays keep their
                // earlier contents.
                if (디바이스리스트박스.Text.Length > 0)
                {
                    var list = 디바이스리스트박스.Text.Replace(Environment.NewLine, "|").Split(new[] { '|' });

                    환경설정변수.getInstance().디바이스리스트 = new string[list.Length];
                    환경설정변수.getInstance().게이트리스트 = new string[list.Length];
                    환경설정변수.getInstance().릴레이리스트 = new string[list.Length];
                    환경설정변수.getInstance().남녀리스트 = new string[list.Length];

                    for (int i = 0; i < list.Length; i++)
                    {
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
            }
            // OK is set after the using block has closed the file, so when Main sees OK and opens
            // Form1, the file is already written.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void 취소버튼_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void Form_Load(object sender, EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the labels, boxes and buttons at fixed positions. TabIndex runs from 매장코드박스 at 0
        /// to 취소버튼 at 13, and 매장코드박스, 서버아이피박스, KIOSK서버아이피박스 and DB서버아이피박스 start with default text.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.label7 = new Label();
            this.서버아이피박스 = new TextBox();
            this.서버접속아이디박스 = new TextBox();
            this.서버접속비번박스 = new TextBox();
            this.DB접속비번박스 = new TextBox();
            this.DB접속아이디박스 = new TextBox();
            this.DB서버아이피박스 = new TextBox();
            this.DB명박스 = new TextBox();
            this.확인버튼 = new Button();
            this.취소버튼 = new Button();
            this.매장코드박스 = new TextBox();
            this.label8 = new Label();
            this.KIOSK서버아이피박스 = new TextBox();
            this.label9 = new Label();
            this.label10 = new Label();
            this.프로그램종류콤보 = new ComboBox();
            this.label11 = new Label();
            this.디바이스박스 = new TextBox();
            this.label12 = new Label();
            this.디바이스리스트박스 = new TextBox();
            this.label13 = new Label();
            this.label14 = new Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(34, 38);
            this.label1.Name = "label1";
            this.label1.Size = new Size(109, 12);
            this.label1.TabIndex = 15;
            this.label1.Text = "BioStar 서버아이피";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(10, 62);
            this.label2.Name = "label2";
            this.label2.Size = new Size(133, 12);
            this.label2.TabIndex = 16;
            this.label2.Text = "BioStar 서버접속아이디";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(23, 86);
            this.label3.Name = "label3";
            this.label3.Size = new Size(121, 12);
            this.label3.TabIndex = 17;
            this.label3.Text = "BioStar 서버접속비번";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(103, 136);
            this.label4.Name = "label4";
            this.label4.Size = new Size(41, 12);
            this.label4.TabIndex = 19;
            this.label4.Text = "디비명";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(71, 208);
            this.label5.Name = "label5";
            this.label5.Size = new Size(73, 12);
            this.label5.TabIndex = 22;
            this.label5.Text = "DB 접속비번";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(59, 184);
            this.label6.Name = "label6";
            this.label6.Size = new Size(85, 12);
            this.label6.TabIndex = 21;
            this.label6.Text = "DB 접속아이디";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(59, 160);
            this.label7.Name = "label7";
            this.label7.Size = new Size(85, 12);
            this.label7.TabIndex = 20;
            this.label7.Text = "DB 서버아이피";
            // 
            // 서버아이피박스
            // 
            this.서버아이피박스.Location = new Point(148, 35);
            this.서버아이피박스.Margin = new Padding(3, 2, 3, 2);
            this.서버아이피박스.Name = "서버아이피박스";
            this.서버아이피박스.Size = new Size(138, 21);
            this.서버아이피박스.TabIndex = 1;
            this.서버아이피박스.Text = "127.0.0.1";
            // 
            // 서버접속아이디박스
            // 
            this.서버접속아이디박스.Location = new Point(148, 59);
            this.서버접속아이디박스.Margin = new Padding(3, 2, 3, 2);
            this.서버접속아이디박스.Name = "서버접속아이디박스";
            this.서버접속아이디박스.Size = new Size(138, 21);
            this.서버접속아이디박스.TabIndex = 2;
            // 
            // 서버접속비번박스
            // 
            this.서버접속비번박스.Location = new Point(148, 83);
            this.서버접속비번박스.Margin = new Padding(3, 2, 3, 2);
            this.서버접속비번박스.Name = "서버접속비번박스";
            this.서버접속비번박스.Size = new Size(138, 21);
            this.서버접속비번박스.TabIndex = 3;
            // 
            // DB접속비번박스
            // 
            this.DB접속비번박스.Location = new Point(148, 205);
            this.DB접속비번박스.Margin = new Padding(3, 2, 3, 2);
            this.DB접속비번박스.Name = "DB접속비번박스";
            this.DB접속비번박스.Size = new Size(138, 21);
            this.DB접속비번박스.TabIndex = 8;
            // 
            // DB접속아이디박스
            // 
            this.DB접속아이디박스.Location = new Point(148, 181);
            this.DB접속아이디박스.Margin = new Padding(3, 2, 3, 2);
            this.DB접속아이디박스.Name = "DB접속아이디박스";
            this.DB접속아이디박스.Size = new Size(138, 21);
            this.DB접속아이디박스.TabIndex = 7;
            // 
            // DB서버아이피박스
            // 
            this.DB서버아이피박스.Location = new Point(148, 157);
            this.DB서버아이피박스.Margin = new Padding(3, 2, 3, 2);
            this.DB서버아이피박스.Name = "DB서버아이피박스";
            this.DB서버아이피박스.Size = new Size(138, 21);
            this.DB서버아이피박스.TabIndex = 6;
            this.DB서버아이피박스.Text = "127.0.0.1";
            // 
            // DB명박스
            // 
            this.DB명박스.Location = new Point(148, 133);
            this.DB명박스.Margin = new Padding(3, 2, 3, 2);
            this.DB명박스.Name = "DB명박스";
            this.DB명박스.Size = new Size(138, 21);
            this.DB명박스.TabIndex = 5;
            // 
            // 확인버튼
            // 
            this.확인버튼.Location = new Point(43, 431);
            this.확인버튼.Margin = new Padding(3, 2, 3, 2);
            this.확인버튼.Name = "확인버튼";
            this.확인버튼.Size = new Size(101, 26);
            this.확인버튼.TabIndex = 12;
            this.확인버튼.Text = "확인";
            this.확인버튼.UseVisualStyleBackColor = true;
            this.확인버튼.Click += new EventHandler(this.확인버튼_Click);
            // 
            // 취소버튼
            // 
            this.취소버튼.Location = new Point(158, 431);
            this.취소버튼.Margin = new Padding(3, 2, 3, 2);
            this.취소버튼.Name = "취소버튼";
            this.취소버튼.Size = new Size(101, 26);
            this.취소버튼.TabIndex = 13;
            this.취소버튼.Text = "취소";
            this.취소버튼.UseVisualStyleBackColor = true;
            this.취소버튼.Click += new EventHandler(this.취소버튼_Click);
            // 
            // 매장코드박스
            // 
            this.매장코드박스.Location = new Point(148, 11);
            this.매장코드박스.Margin = new Padding(3, 2, 3, 2);
            this.매장코드박스.Name = "매장코드박스";
            this.매장코드박스.Size = new Size(138, 21);
            this.매장코드박스.TabIndex = 0;
            this.매장코드박스.Text = "0001";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(88, 14);
            this.label8.Name = "label8";
            this.label8.Size = new Size(53, 12);
            this.label8.TabIndex = 14;
            this.label8.Text = "매장코드";
            // 
            // KIOSK서버아이피박스
            // 
            this.KIOSK서버아이피박스.Location = new Point(148, 108);
            this.KIOSK서버아이피박스.Margin = new Padding(3, 2, 3, 2);
            this.KIOSK서버아이피박스.Name = "KIOSK서버아이피박스";
            this.KIOSK서버아이피박스.Size = new Size(138, 21);
            this.KIOSK서버아이피박스.TabIndex = 4;
            this.KIOSK서버아이피박스.Text = "127.0.0.1";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(39, 111);
            this.label9.Name = "label9";
            this.label9.Size = new Size(105, 12);
            this.label9.TabIndex = 18;
            this.label9.Text = "KIOSK 서버아이피";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new Point(63, 236);
            this.label10.Name = "label10";
            this.label10.Size = new Size(81, 12);
            this.label10.TabIndex = 23;
            this.label10.Text = "프로그램 종류";
            // 
            // 프로그램종류콤보
            // 
            this.프로그램종류콤보.DropDownStyle = ComboBoxStyle.DropDownList;
            this.프로그램종류콤보.FormattingEnabled = true;
            this.프로그램종류콤보.Items.AddRange(new object[] { "키오스크용", "관리자용" });
            this.프로그램종류콤보.Location = new Point(148, 231);
            this.프로그램종류콤보.Name = "프로그램종류콤보";
            this.프로그램종류콤보.Size = new Size(138, 20);
            this.프로그램종류콤보.TabIndex = 9;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new Point(23, 260);
            this.label11.Name = "label11";
            this.label11.Size = new Size(121, 12);
            this.label11.TabIndex = 24;
            this.label11.Text = "페이스 등록 디바이스";
            // 
            // 디바이스박스
            // 
            this.디바이스박스.Location = new Point(148, 256);
            this.디바이스박스.Margin = new Padding(3, 2, 3, 2);
            this.디바이스박스.Name = "디바이스박스";
            this.디바이스박스.Size = new Size(138, 21);
            this.디바이스박스.TabIndex = 10;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new Point(13, 285);
            this.label12.Name = "label12";
            this.label12.Size = new Size(133, 12);
            this.label12.TabIndex = 25;
            this.label12.Text = "디바이스별 게이트 설정";
            // 
            // 디바이스리스트박스
            // 
            this.디바이스리스트박스.Location = new Point(12, 320);
            this.디바이스리스트박스.Multiline = true;
            this.디바이스리스트박스.Name = "디바이스리스트박스";
            this.디바이스리스트박스.Size = new Size(274, 81);
            this.디바이스리스트박스.TabIndex = 11;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Font = new Font("굴림", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(129)));
            this.label13.Location = new Point(8, 306);
            this.label13.Name = "label13";
            this.label13.Size = new Size(284, 11);
            this.label13.TabIndex = 26;
            this.label13.Text = "(디바이스 아이디, 게이트번호, 릴레이 아이피, 남녀구분)";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Font = new Font("굴림", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(129)));
            this.label14.Location = new Point(13, 406);
            this.label14.Name = "label14";
            this.label14.Size = new Size(172, 11);
            this.label14.TabIndex = 27;
            this.label14.Text = "남녀구분 : 공용->0, 남->1, 여->2";
            // 
            // 환경설정
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(301, 468);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.디바이스리스트박스);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.디바이스박스);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.프로그램종류콤보);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.KIOSK서버아이피박스);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.매장코드박스);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.취소버튼);
            this.Controls.Add(this.확인버튼);
            this.Controls.Add(this.DB명박스);
            this.Controls.Add(this.DB서버아이피박스);
            this.Controls.Add(this.DB접속아이디박스);
            this.Controls.Add(this.DB접속비번박스);
            this.Controls.Add(this.서버접속비번박스);
            this.Controls.Add(this.서버접속아이디박스);
            this.Controls.Add(this.서버아이피박스);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Margin = new Padding(3, 2, 3, 2);
            this.MaximizeBox = false;
            this.Name = "환경설정";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "환경설정";
            this.Load += new EventHandler(this.Form_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
