/*
 * Connects this form to an access-control server and a Suprema fingerprint scanner, and handles
 * the form events that enroll, update and select members. Each server call builds its own
 * HttpClient from the server address in 환경설정변수 and the session ID from socket. No request is made
 * while that session ID is null. Fingerprint enrollment runs as a chain: RegisterFingerPrint →
 * ScanFingerprint → ExtractTemplateToUserSuprema → RegisterFingerPrintToUser, and the last step's
 * 1 or -1 is passed back up. The shared state is _scanner, which LoadScannerSuprema and
 * UpdateScannerListSuprema must set before any capture, and the selected member, whose ID is kept
 * in 선택된회원박스.Tag and whose phone number is kept in its Text. Phone input is limited to digits and
 * reformatted with hyphens on every key release.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Suprema;

namespace BSControl
{
    public partial class Form1 : Form
    {
        // ****************** Bio star  Processes   **************
        private int DeleteUsers(string userID)
        {
            // Deletes one server user by ID. Returns 1 on a success status, and -1 when there is
            // no session or the server refuses.
            if (socket.GetSessionID() == null)
            {
                return -1;
            }
            var handler = new HttpClientHandler();
            HttpClient client = new HttpClient(handler);
            // Expect: 100-continue is turned off and Connection: close is sent, so each request
            // goes in one round trip on a fresh connection.
            client.DefaultRequestHeaders.ExpectContinue = false;
            client.DefaultRequestHeaders.ConnectionClose = true;
            client.DefaultRequestHeaders.Add("bs-session-id", socket.GetSessionID());

            // .Result blocks the calling UI thread until the server answers. The query always
            // carries group_id=1 along with the ID.
            var response = client.DeleteAsync("https://"+ 환경설정변수.getInstance().서버아이피 + "/api/users?id=" + userID + "&group_id=1").Result;
            // The user grid is cleared whether the delete succeeded or not, so it must be
            // reloaded, for example through ListUsers, to show current data.
            유저리스트.Rows.Clear();
            if (response.IsSuccessStatusCode)
            {
                return 1;
            }
            else
            {
                // A failure is written to the event grid as two rows: a fixed message, then the
                // response summary.
                이벤트리스트.Rows.Add("User Delete Failed");
                이벤트리스트.Rows.Add(response.ToString());
                return -1;
            }
        }
        /// <summary>
        /// Changes only a user's expiry_datetime through a PUT to /api/users/{UserID}.
        /// ExpiryDatetime is pasted into the JSON text as given, so it must already be in the
        /// server's date-time layout. Returns 1 on success and -1 otherwise.
        /// </summary>
        private int UpdateUser(String UserID, String ExpiryDatetime)
        {
            if (socket.GetSessionID() == null)
            {
                return -1;
            }
            var handler = new HttpClientHandler();
            HttpClient client = new HttpClient(handler);
            client.DefaultRequestHeaders.ExpectContinue = false;
            client.DefaultRequestHeaders.ConnectionClose = true;
            client.DefaultRequestHeaders.Add("bs-session-id", socket.GetSessionID());

            var ReqURL =  "https://"+ 환경설정변수.getInstance().서버아이피 + "/api/users/" + UserID;

            var stringContent = new StringContent("{ \"User\": " + "{\"expiry_datetime\": \"" + ExpiryDatetime + "\"}}", Encoding.UTF8, "application/json");
            var response = client.PutAsync(ReqURL, stringContent).Result;
            if (response.IsSuccessStatusCode)
            {
                return 1;
            }
            else
            {
                이벤트리스트.Rows.Add("User Update Failed");
                이벤트리스트.Rows.Add(response.ToString());
                return -1;
            }
        }
        /// <summary>
        /// Requests the full user list only to confirm that the session and server respond; the
        /// body is never read. On success it hands off to ScanFingerprint and returns that result.
        /// A failed list request is traced only on the console, not in the event grid.
        /// </summary>
        private int RegisterFingerPrint(string UserID)
        {
            if (socket.GetSessionID() == null)
            {
                return -1;
            }
            var handler = new HttpClientHandler();
            HttpClient client = new HttpClient(handler);
            client.DefaultRequestHeaders.ExpectContinue = false;
            client.DefaultRequestHeaders.ConnectionClose = true;
            client.DefaultRequestHeaders.Add("bs-session-id", socket.GetSessionID());

            // User 등록 시작
            Console.WriteLine("Select User ID for Fingerprint Registration...");
            var response = client.GetAsync("https://"+ 환경설정변수.getInstance().서버아이피 + "/api/users").Result;
            if (response.IsSuccessStatusCode)
            {
                return ScanFingerprint(UserID);

            }
            else
            {
                Console.WriteLine("Retrieving User List Failed");
                Console.WriteLine(response.ToString());
                return -1;
            }
        }
        // Biostar Fingerprint Scanning
        private int ScanFingerprint(string UserID)
        {
            // _scanner is null only after UpdateScannerListSuprema found no attached device.
            if (_scanner == null)
            {
                return -1;
            }

            // Clearing the buffer first keeps an image left from an earlier capture from being
            // extracted.
            _scanner.ClearCaptureImageBuffer();

            // The timeout is set again for each capture, replacing the 7000 that
            // UpdateScannerListSuprema set.
            _scanner.Timeout = TimeoutLedScannerSuprema;
            UFS_STATUS ufs_status = _scanner.CaptureSingleImage();
            if (ufs_status == UFS_STATUS.OK)
            {
                return ExtractTemplateToUserSuprema(UserID);
            }
            else
            {
                // The error text is stored in _mStrError but not shown here; the caller sees only
                // -1.
                UFScanner.GetErrorString(ufs_status, out _mStrError);
                return -1;
            }
        }
        /// <summary>
        /// 바이이트를 스트링으로 변환
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private static string BytesToString(byte[] bytes)
        {
            // StreamReader decodes as UTF-8 by default and switches encoding if the bytes begin
            // with a byte-order mark.
            using (MemoryStream ms = new MemoryStream(bytes))
            using (var sr = new StreamReader(ms))
                return sr.ReadToEnd();
        }

        private int ExtractTemplateToUserSuprema(string UserID)
        {
            // The buffer length matches the TemplateSize given to the scanner in
            // UpdateScannerListSuprema.
            byte[] _template = new byte[MAX_TEMPLATE_SIZE];
            UFS_STATUS ufs_status;
            int templateSize, enrollQuality;
            ufs_status = _scanner.ExtractEx(MAX_TEMPLATE_SIZE, _template, out templateSize, out enrollQuality);

            if (ufs_status == UFS_STATUS.OK)
            {
                // The whole MAX_TEMPLATE_SIZE buffer is Base64-encoded. templateSize and
                // enrollQuality are not used after extraction.
                var EncodedText = Convert.ToBase64String(_template);
                return RegisterFingerPrintToUser(UserID, EncodedText);
            }
            else
            {
                string szError;
                UFScanner.GetErrorString(ufs_status, out szError);
                return -1;
            }
        }
        private void LoadScannerSuprema()
        {
            // _scanner is replaced with a new object before Init. If Init then fails, the method
            // returns early: _scanner keeps that object instead of becoming null, and no
            // device-change handler is attached.
            _mScannerManager = new UFScannerManager(this);
            _scanner = new UFScanner();

            UFS_STATUS ufs_status = _mScannerManager.Init();
            if (ufs_status != UFS_STATUS.OK)
            {
                UFScanner.GetErrorString(ufs_status, out _mStrError);
                MessageBox.Show("지문 등록기 연결 실패");
                return;
            }

            // Subscribing before the first refresh means that scanners plugged in or removed later
            // run UpdateScannerListSuprema again.
            _mScannerManager.ScannerEvent += ScannerEvent;

            UpdateScannerListSuprema();
        }
        private void ScannerEvent(object sender, UFScannerManagerScannerEventArgs e)
        {
            UpdateScannerListSuprema();
        }

        private void UpdateScannerListSuprema()
        {
            // Only the first attached scanner is ever used. With none attached, _scanner becomes
            // null, which ScanFingerprint reports as -1.
            if (_mScannerManager.Scanners.Count == 0)
            {
                _scanner = null;
                return;
            }

            _scanner = _mScannerManager.Scanners[0];
            _scanner.Timeout = 7000;
            _scanner.TemplateSize = MAX_TEMPLATE_SIZE;
            _scanner.DetectCore = false;

        }

        // Core conducts the FP matching  
        private int CheckFingerPrint(string UserID, string template0)
        {
            // Sends a Base64 template to /api/server_matching/identify_finger so the server
            // matches it. Only the status code decides the result (1 or -1). response.ToString()
            // prints the status line and headers, not the response body.
            Console.WriteLine("*****RegisterFingerPrintToUser Task Started******");
            if (socket.GetSessionID() == null)
            {
                Console.WriteLine("You must log in first!");
                return -1;
            }
            var handler = new HttpClientHandler();
            HttpClient client = new HttpClient(handler);
            client.DefaultRequestHeaders.ExpectContinue = false;
            client.DefaultRequestHeaders.ConnectionClose = true;
            client.DefaultRequestHeaders.Add("bs-session-id", socket.GetSessionID());

            Console.WriteLine("Registering Fingerprint to USER(" + UserID+ ") ...");
            var ReqURL = "https://"+ 환경설정변수.getInstance().서버아이피 + "/api/server_matching/identify_finger";
            var stringContent = new StringContent("{ \"ServerMatching\": { \"template\": \"" + template0 + "\"}}", Encoding.UTF8, "application/json");

            var response = client.PutAsync(ReqURL, stringContent).Result;
            if (response.IsSuccessStatusCode)
            {
                Console.WriteLine(response.ToString());
                Console.WriteLine("***** FINGERPRINT is now registered to  User " + UserID + " *****");
                return 1;

            }
            else
            {
                Console.WriteLine("Failed to Register FINGERPRINT to User(" + UserID + ")");
                Console.WriteLine(response.ToString());
                return -1;

            }

        }
        private int RegisterFingerPrintToUser(string UserID, string template0)
        {
            // Stores one fingerprint on the user with a PUT to /api/users/{UserID}. The single
            // entry in fingerprint_templates uses the same capture for template0 and template1,
            // with finger_mask false and isNew true as fixed values. Returns 1 on success and -1
            // on no session or failure.
            Console.WriteLine("*****RegisterFingerPrintToUser Task Started******");
            if (socket.GetSessionID() == null)
            {
                Console.WriteLine("You must log in first!");
                return -1;
            }
            var handler = new HttpClientHandler();
            HttpClient client = new HttpClient(handler);
            client.DefaultRequestHeaders.ExpectContinue = false;
            client.DefaultRequestHeaders.ConnectionClose = true;
            client.DefaultRequestHeaders.Add("bs-session-id", socket.GetSessionID());

                    Console.WriteLine("Registering Fingerprint to USER(" + UserID + ") ...");
                    var ReqURL = "https://"+ 환경설정변수.getInstance().서버아이피 + "/api/users/" + UserID;
                    var stringContent = new StringContent("{ \"User\": { \"fingerprint_templates\": [ { \"template0\": \"" + template0 + "\", \"template1\": \"" + template0 + "\", \"finger_mask\": false,\"isNew\": true}  ] }}", Encoding.UTF8, "application/json");

                    var response = client.PutAsync(ReqURL, stringContent).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        Console.WriteLine(response.ToString());
                        Console.WriteLine("***** FINGERPRINT is now registered to  User " + UserID + " *****");
                        return 1;

                    }
                    else
                    {
                        Console.WriteLine("Failed to Register FINGERPRINT to User(" + UserID + ")");
                        Console.WriteLine(response.ToString());
                        return -1;

                  }

        }
        // ******************** End of Bio star Processsing  *******************

        // ******************** START EVENT HANDLERS ******************** //
        private void button4_Click_1(object sender, EventArgs e)
        {
            // Enrolls a new member. Name and phone must both be filled; the phone box already
            // holds autoHyphen's hyphenated text.
            if (이름박스.Text == "" || 휴대폰번호박스.Text == "")
            {
                MessageBox.Show("이름과 휴대폰번호를 입력해 주세요.");
            }
            else
            {
                date_time = DateTime.Now;
                ms = date_time.Millisecond;
                // "hh" is a 12-hour clock, so morning and evening entries read alike. The
                // millisecond count is appended after a space.
                이벤트리스트.Rows.Add(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss ") + ms + " 사용자 아이디 검색 수동");
                // Picks the lowest ID whose next number is free. For IDs 1, 2, 4 the candidates 2,
                // 3, 5 leave 3 and 5, so the result is 3. An empty table gives NULL, which ISNULL
                // turns into 1. For IDs 2, 3 the result is 4, because a missing 1 is never a
                // candidate.
                DataTable AllData = m_Conn.getData("SELECT ISNULL(min(아이디+1), 1) AS 아이디 FROM 바이오인증 WHERE(아이디 + 1) NOT IN(SELECT 아이디 FROM 바이오인증)");
                date_time = DateTime.Now;
                ms = date_time.Millisecond;
                이벤트리스트.Rows.Add(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss ") + ms + " 바이오스타 사용자 생성 시작 수동");
                // Index 0 selects fingerprint enrollment; any other index selects face enrollment.
                if (comboBox1.SelectedIndex == 0)
                {
                    // -1 means the server user was not created, so there is nothing to undo on
                    // this branch.
                    if (CreateUserTask(AllData.Rows[0][0].ToString(), 이름박스.Text, 휴대폰번호박스.Text, "2030-12-31T23:59:59.00Z") == -1)
                    {
                        MessageBox.Show("사용자 등록 실패");
                    }
                    else
                    {
                        if (RegisterFingerPrint(AllData.Rows[0][0].ToString()) == 1)
                        {
                            // The local row is written only after the server holds the
                            // fingerprint; 인증구분 '1' marks a fingerprint member. If the insert
                            // fails, the server user is deleted so the server and 바이오인증 stay in
                            // step. Single quotes in the phone text are doubled.
                            if (m_Conn.executeQuery("INSERT INTO 바이오인증(매장코드, 아이디, 회원휴대폰번호, 인증구분) VALUES('" + 환경설정변수.getInstance().매장코드 + "', " + string.Format("'{0}', ", AllData.Rows[0][0]) + "'" + 휴대폰번호박스.Text.Replace("'", "''") + "', '1')", true) != true)
                            {
                                DeleteUsers(AllData.Rows[0][0].ToString());
                                return;
                            }
                        }
                        else
                        {
                            // A fingerprint failure removes the server user created just above.
                            DeleteUsers(AllData.Rows[0][0].ToString());
                            MessageBox.Show("지문 등록 실패");
                            return;
                        }
                    }
                }
                else
                {
                    date_time = DateTime.Now;
                    ms = date_time.Millisecond;
                    이벤트리스트.Rows.Add(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss ") + ms + " 바이오스타 얼굴인식 시작 수동");
                    // This branch passes true to ScanAndRegisterVisualFace with the new ID and the
                    // configured face device; it makes no CreateUserTask call of its own.
                    if (ScanAndRegisterVisualFace(AllData.Rows[0][0].ToString(), 환경설정변수.getInstance().페이스등록디바이스, true) == 1)
                    {
                        date_time = DateTime.Now;
                        ms = date_time.Millisecond;
                        이벤트리스트.Rows.Add(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss ") + ms + " 데이터베이스에 사용자 추가 수동");
                        // 인증구분 '2' marks a face member. As on the fingerprint branch, an insert
                        // failure removes the server user.
                        if (m_Conn.executeQuery("INSERT INTO 바이오인증(매장코드, 아이디, 회원휴대폰번호, 인증구분) VALUES('" + 환경설정변수.getInstance().매장코드 + "', " + string.Format("'{0}', ", AllData.Rows[0][0]) + "'" + 휴대폰번호박스.Text.Replace("'", "''") + "', '2')", true) != true)
                        {
                            DeleteUsers(AllData.Rows[0][0].ToString());
                            return;
                        }
                    }
                    else
                    {
                        // A face failure also deletes the server user for this ID.
                        DeleteUsers(AllData.Rows[0][0].ToString());
                        MessageBox.Show("페이스 등록 실패");
                    }
                }
            }
        }

        private void button6_Click_1(object sender, EventArgs e)
        {
            // Text is filled only when the double-clicked user has a row in 바이오인증, so this checks
            // for a matched selection; Tag carries the user ID.
            if (String.IsNullOrEmpty(선택된회원박스.Text))
            {
                MessageBox.Show("선택된 회원이 없습니다.");
            }
            else
            {
                // The expiry is the date picker's text, "T", the time picker's text and ".00Z".
                // UpdateUser's result is ignored, so a failure shows only in the event grid.
                UpdateUser(선택된회원박스.Tag.ToString(), 수정만료일피커.Text + "T" + 수정만료시피커.Text + ".00Z");
                // Clearing Tag and Text after each action forces a new double-click before the
                // next update or enrollment.
                선택된회원박스.Tag = "";
                선택된회원박스.Text = "";
            }
        }

        private void button7_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(선택된회원박스.Text))
            {
                MessageBox.Show("선택된 회원이 없습니다.");
            }
            else
            { 
                // Re-enrolls an existing member with the chosen method. The face path passes
                // false, where new-member enrollment passes true. Both results are ignored here.
                if(comboBox1.SelectedIndex == 0)
                {
                    RegisterFingerPrint(선택된회원박스.Tag.ToString());
                }
                else
                {
                   ScanAndRegisterVisualFace(선택된회원박스.Tag.ToString(), 환경설정변수.getInstance().페이스등록디바이스, false);
                }
                선택된회원박스.Tag = "";
                선택된회원박스.Text = "";
            }
        }

        private void 유저리스트_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Columns 0 and 1 of the selected row hold the ID and the name. SelectedRows[0]
            // requires a selected row at the moment of the double-click.
            선택된회원박스.Tag = 유저리스트.SelectedRows[0].Cells[0].Value.ToString();
            선택된회원이름박스.Text = 유저리스트.SelectedRows[0].Cells[1].Value.ToString();
            DataTable AllData = m_Conn.getData("select * from 바이오인증 where 아이디 = '" + 유저리스트.SelectedRows[0].Cells[0].Value.ToString().Replace("'", "''") + "'");

            try
            {
                // With no matching local row, Rows[0] throws. The catch then clears all three
                // selection fields, so the update and enrollment buttons refuse to act.
                선택된회원박스.Text = AllData.Rows[0]["회원휴대폰번호"].ToString();
            }
            catch(Exception ex)
            {
                선택된회원박스.Tag = "";
                선택된회원박스.Text = "";
                선택된회원이름박스.Text = "";
                MessageBox.Show("바이오인증 테이블에 등록된 사용자가 없습니다.");
            }
        }
        private void 검색버튼_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(검색박스.Text))
            {
                MessageBox.Show("검색어를 입력해 주세요.");
            }
            else
            {
                // The search text goes to ListUsers, which fills the user grid.
                ListUsers(검색박스.Text);
            }
        }
        private void Form_Resize(object sender, EventArgs e)
        {
            // Only when 프로그램종류 is "0" does minimizing hide the window and remove it from the
            // taskbar; other values keep the normal minimize.
            if (WindowState == FormWindowState.Minimized && 환경설정변수.getInstance().프로그램종류.Equals("0"))
            {
                this.ShowInTaskbar = false;
                this.Visible = false;
                this.WindowState = FormWindowState.Minimized;
            }
        }

        // ******************** END EVENT HANDLERS ******************** //
        private void 휴대폰번호박스_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits and Backspace (character code 8) get through. Hyphens are never typed;
            // autoHyphen inserts them on KeyUp.
            if (!char.IsDigit(e.KeyChar) && e.KeyChar != Convert.ToInt32(Keys.Back))
            {
                e.Handled = true;
            }
        }
        private void 휴대폰번호박스_KeyUp(object sender, KeyEventArgs e)
        {
            // After Backspace no hyphen is put back at the end, so the prefix digits can be deleted.
            휴대폰번호박스.Text = e.KeyCode == Keys.Back ? autoHyphen(휴대폰번호박스.Text).TrimEnd('-') : autoHyphen(휴대폰번호박스.Text);
            // Replacing Text moves the caret, so it is put back at the end for continued typing.
            휴대폰번호박스.SelectionStart = 휴대폰번호박스.Text.Length;
        }

        /// <summary>
        /// Removes all hyphens, then regroups the digits by their count and by whether they start
        /// with "02". Example: "01012345678" (11 digits) becomes "010-1234-5678".
        /// </summary>
        public string autoHyphen(string tel)
        {
            string head = "";
            string body = "";
            string tail = "";
            string value = "";

            string num = tel.Replace("-", "");

            // 2 to 7 digits is the partial format used while typing. Without "02": "010" becomes
            // "010-", "01012" becomes "010-12", and "0101234" becomes "010-123-4".
            if (num.Length >= 2 && num.Length < 8)
            {
                if (num.Substring(0, 2) != "02")
                {
                    if (num.Length == 3)
                    {
                        value = num+"-";
                    }
                    else if (num.Length > 3 && num.Length < 6)
                    {
                        head = num.Substring(0, 3);
                        body = num.Substring(3, num.Length - 3);

                        value = head + "-" + body;
                    }
                    else if (num.Length > 3 && num.Length > 6)
                    {
                        head = num.Substring(0, 3);
                        body = num.Substring(3, 3);
                        tail = num.Substring(6, num.Length - 6);

                        value = head + "-" + body + "-" + tail;
                    }
                    else
                    {
                        // Six digits without "02" reach this branch and return tel unchanged,
                        // hyphens included; "010-123" stays "010-123".
                        value = tel;
                    }
                }
                else
                {
                    // With "02": "02" becomes "02-", "02123" becomes "02-123", and "021234"
                    // becomes "02-123-4".
                    if (num.Length == 2)
                    {
                        value = num + "-";
                    }
                    else if (num.Length > 2 && num.Length < 6)
                    {
                        head = num.Substring(0, 2);
                        body = num.Substring(2, num.Length - 2);

                        value = head + "-" + body;
                    }
                    else if (num.Length > 2 && num.Length > 5)
                    {
                        head = num.Substring(0, 2);
                        body = num.Substring(2, 3);
                        tail = num.Substring(5, num.Length - 5);

                        value = head + "-" + body + "-" + tail;
                    }
                }
            }
            // 서울 32-//
            else if (num.Length == 8 && num.Substring(0, 2) == "02")
            {
                // 8 digits with "02" split 2-3-3: "02123456" becomes "02-123-456".
                head = num.Substring(0, 2);
                body = num.Substring(2, 3);
                tail = num.Substring(5, 3);
                value = head + "-" + body + "-" + tail;
            }
            // 그외 지역
            else if (num.Length == 8 && num.Substring(0, 2) != "02")
            {
                // 8 digits otherwise split 4-4: "12345678" becomes "1234-5678".
                head = num.Substring(0, 4);
                body = num.Substring(4, 4);

                value = head + "-" + body;
            }
            // 서울 414--//
            else if (num.Length == 9 && num.Substring(0, 2) == "02")
            {
                // 9 digits with "02" split 2-3-4: "021234567" becomes "02-123-4567".
                head = num.Substring(0, 2);
                body = num.Substring(2, 3);
                tail = num.Substring(5, 4);
                value = head + "-" + body + "-" + tail;
            }
            // 그 외 지역
            else if (num.Length == 9 && num.Substring(0, 2) != "02") 
            {
                // 9 digits otherwise split 3-4-2: "123456789" becomes "123-4567-89".
                head = num.Substring(0, 3);
                body = num.Substring(3, 4);
                tail = num.Substring(7, 2);

                value = head + "-" + body + "-" + tail;
            }
            // 서울
            else if (num.Length == 10 && num.Substring(0, 2) == "02")
            {
                // 10 digits with "02" split 2-4-4: "0212345678" becomes "02-1234-5678".
                head = num.Substring(0, 2);
                body = num.Substring(2, 4);
                tail = num.Substring(6, 4);
                value = head + "-" + body + "-" + tail;
            }
            // 기타
            else if (num.Length == 10 && num.Substring(0, 2) != "02") 
            {
                // 10 digits otherwise split 3-3-4: "1234567890" becomes "123-456-7890".
                head = num.Substring(0, 3);
                body = num.Substring(3, 3);
                tail = num.Substring(6, 4);

                value = head + "-" + body + "-" + tail;
            }
            // 핸드폰
            else if (num.Length == 11)
            {
                // 11 digits always split 3-4-4, whatever the prefix.
                head = num.Substring(0, 3);
                body = num.Substring(3, 4);
                tail = num.Substring(7, 4);

                value = head + "-" + body + "-" + tail;
            }
            else
            {
                // 0 or 1 digits, or more than 11, come back as bare digits with no hyphens.
                value = num;
            }

            return value;
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer's component container, if one exists, before the base Form
            // cleanup.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
