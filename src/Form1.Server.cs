/*
 * Connects this form to an HTTPS REST server at 환경설정변수's 서버아이피, sending the id from
 * socket.GetSessionID() in a bs-session-id header on each request. DataRecevieEvent handles
 * websocket messages: type "E" appends to the 이벤트리스트 grid, and type "C" with data "1" enables the
 * action buttons and then calls ListDevices to fill 디바이스리스트. CreateUserTask and
 * ScanAndRegisterVisualFace return 1 or a scan result on success and -1 when there is no session
 * or the server answers with a non-success status, logging the failure in 이벤트리스트.
 */
using System;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Resources;

namespace BSControl
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// 디바이스 목록 조회
        /// </summary>
        private async void ListDevices()
        {
            // A null session id means no login yet, so the method returns before the grid is
            // cleared and any earlier rows stay.
            if (socket.GetSessionID() == null)
                return;
            HttpClient httpclient = new HttpClient(new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback =
                (sender, cert, chain, sslPolicyErrors) => true
            });
            httpclient.DefaultRequestHeaders.ExpectContinue = false;
            httpclient.DefaultRequestHeaders.ConnectionClose = true;
            httpclient.DefaultRequestHeaders.Add("bs-session-id", socket.GetSessionID());
            // GetAsync is waited on with .Result, so the response is complete before the grid is
            // cleared. Only the body read below is awaited.
            var vsResponse = httpclient.GetAsync("https://" + 환경설정변수.getInstance().서버아이피 + "/api/devices").Result;
            
            // The grid is cleared before the status check, so a failed request leaves the device
            // list empty.
            디바이스리스트.Rows.Clear();   //기존 디바이스 리스트 초기화

            if (vsResponse.IsSuccessStatusCode)
            {
                var res = await vsResponse.Content.ReadAsStringAsync();    //jsonstring
                dynamic parsedString = JsonConvert.DeserializeObject(res);                
                // The loop count comes from the total field, not from the length of the rows
                // array. Each entry adds one grid row of id and name, so a total of 3 adds three
                // rows.
                int total = parsedString.DeviceCollection.total;   //등록된 모든 기기 
                
                for (int count = 0; count < total; count++)
                {
                    디바이스리스트.Rows.Add(parsedString.DeviceCollection.rows[count].id, parsedString.DeviceCollection.rows[count].name);
                }
            }
            else
            {
                // On failure two rows are logged: a fixed message, then the response's ToString,
                // which includes the status code and reason.
                이벤트리스트.Rows.Add("Listing Devices Failed");
                이벤트리스트.Rows.Add(vsResponse.ToString());
                return;
            }
        }


        /// <summary>
        /// 웹소켓 이벤트처리
        /// </summary>
        /// <param name="type"></param>
        /// <param name="data"></param>
        private void DataRecevieEvent(string type, string data)
        {
            // Invoke runs the body on the form's UI thread, so the grid and button updates happen
            // there whatever thread raises the event.
            this.Invoke(new Action(() =>
            {
                if (type.Equals("E")) //웹소켓 Event
                {
                    이벤트리스트.Rows.Add(data);
                    // Keeps the log at no more than 100 rows by dropping the oldest from the top.
                    // With 101 rows, row 0 is removed once.
                    while (이벤트리스트.Rows.Count > 100)
                        이벤트리스트.Rows.Remove(이벤트리스트.Rows[0]);
                    // Scrolls so that the newest entry is visible.
                    이벤트리스트.FirstDisplayedScrollingRowIndex = 이벤트리스트.Rows.Count - 1;
                }
                else
                {
                    // Only "E" and "C" are handled. A "C" message with any data other than "1"
                    // changes nothing.
                    if (type.Equals("C"))   //웹소켓 Control(연결)
                    {
                        if (data.Equals("1"))
                        {
                            button3.Enabled = false;    //연결버튼
                            button1.Enabled = true;     //사용자 추가
                            button2.Enabled = true;     //사용자목록
                            button4.Enabled = true;     //사용자 지문스캔
                            button5.Enabled = true;     //사용자 지문삭제
                            button6.Enabled = true;     //사용자 안면스캔(지문센서 모델은 지원하지 않음)
                            button7.Enabled = true;     //사용자 안면삭제
                            // ListDevices is async void and is not awaited. It starts inside the
                            // Invoke callback, once the buttons are enabled.
                            ListDevices();
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Returns 1 when the POST succeeds and -1 when there is no session or the server rejects
        /// the request.
        /// </summary>
        private int CreateUserTask(string UserID, string UserName, string phone, string expTime = null)
        {
            if (socket.GetSessionID() == null)      //세션검증
                return -1;

            HttpClient httpclient = new HttpClient(new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback =
                (sender, cert, chain, sslPolicyErrors) => true
            });
            httpclient.DefaultRequestHeaders.ExpectContinue = false;
            httpclient.DefaultRequestHeaders.ConnectionClose = true;
            httpclient.DefaultRequestHeaders.Add("bs-session-id", socket.GetSessionID());

            string uri = "https://" + 환경설정변수.getInstance().서버아이피 + "/api/users";


            // The start time is the local clock now, and the default expiry is one month later.
            DateTime currentDateTime = DateTime.Now;
            DateTime expiryDateTime = currentDateTime.AddMonths(1);

            string json = "{ \"User\": ";
            json += "{" + "\"name\": \"" + UserName + "\", ";
            json += "\"user_id\": \"" + UserID + "\",";
            json += "\"phone\": \"" + phone + "\",";
            json += "\"user_group_id\": { \"id\": 1 }," +
                "\"disabled\": \"false\",";
            // Month, day, hour, minute and second are padded to two digits, so month 3 becomes
            // "03" and second 7 becomes "07". The year is written as is.
            json += "\"start_datetime\": " +
                string.Format("\"{0}-{1}-{2}T{3}:{4}:{5}.00Z\", ", currentDateTime.Year, string.Format("{0:D2}", currentDateTime.Month), string.Format("{0:D2}", currentDateTime.Day), string.Format("{0:D2}", currentDateTime.Hour), string.Format("{0:D2}", currentDateTime.Minute), string.Format("{0:D2}", currentDateTime.Second)) +
                "\"expiry_datetime\": ";

            // When given, expTime is inserted verbatim between quotes, so the caller must supply
            // the complete timestamp text.
            if (expTime == null)
                json += string.Format("\"{0}-{1}-{2}T{3}:{4}:{5}.00Z\", ", expiryDateTime.Year, string.Format("{0:D2}", expiryDateTime.Month), string.Format("{0:D2}", expiryDateTime.Day), string.Format("{0:D2}", expiryDateTime.Hour), string.Format("{0:D2}", expiryDateTime.Minute), string.Format("{0:D2}", expiryDateTime.Second));
            else json += "\"" + expTime + "\", ";

            // login_id repeats UserID. The two closing braces end the User object and the outer
            // object.
            json += "\"login_id\": \"" + UserID + "\"}}";


            StringContent httpContent = new StringContent(json, Encoding.UTF8, "application/json");
            // The POST is waited on with .Result, so the return value reflects the finished
            // request.
            var vsResponse = httpclient.PostAsync(uri, httpContent).Result;

            if (vsResponse.IsSuccessStatusCode)
            {
                return 1;
            }
            else
            {
                이벤트리스트.Rows.Add("User Creation Failed");
                이벤트리스트.Rows.Add(vsResponse.ToString());
                return -1;
            }
        }

        /// <summary>
        /// Returns the result of ScanVisualFace, or -1 when there is no session or the user list
        /// request fails.
        /// </summary>
        private int ScanAndRegisterVisualFace(string userID, string deviceID, bool newUser = false)
        {
            if (socket.GetSessionID() == null)      //세션검증
                return -1;

            HttpClient httpclient = new HttpClient(new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback =
                (sender, cert, chain, sslPolicyErrors) => true
            });
            httpclient.DefaultRequestHeaders.ExpectContinue = false;
            httpclient.DefaultRequestHeaders.ConnectionClose = true;
            httpclient.DefaultRequestHeaders.Add("bs-session-id", socket.GetSessionID());
            // The GET on /api/users only serves as a status check. Its body is never read.
            var vsResponse = httpclient.GetAsync("https://" + 환경설정변수.getInstance().서버아이피 + "/api/users").Result;

            if (vsResponse.IsSuccessStatusCode)
            {
                // The returned task is waited on with .Result, so this method returns only after
                // ScanVisualFace finishes.
                Task<int> task = ScanVisualFace(userID, deviceID, newUser);

                return task.Result;
            }
            else
            {
                이벤트리스트.Rows.Add("Retrieving User List Failed");
                이벤트리스트.Rows.Add(vsResponse.ToString());
                return -1;
            }
        }

    }
}
