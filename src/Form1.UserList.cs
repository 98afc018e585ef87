/*
 * Fills the user grid from the server's user list, merging each user with a phone number kept in
 * the local 바이오인증 table and optionally filtering by a search term. ListUsers needs a session ID
 * from socket, sends it as a request header, reads the JSON reply dynamically and chooses per user
 * whether the local or the server phone number is shown. Failures go to the event grid instead.
 */
using System;
using System.Data;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using Newtonsoft.Json;



namespace BSControl
{
    public partial class Form1 : Form
    {
        #region 일반모드

        /// <summary>
        /// With a non-empty 검색어, only users whose name or phone number contains it are added.
        /// </summary>
        private async void ListUsers(string 검색어 = null)
        {
            // Without a session the method returns before touching either grid, so the previous
            // list stays shown.
            if(socket.GetSessionID() == null)
            {
                return;
            }

            HttpClient hs = new HttpClient(new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) => true
            });
            hs.DefaultRequestHeaders.ExpectContinue = false;
            hs.DefaultRequestHeaders.ConnectionClose = true;
            // The server reads the session from this header.
            hs.DefaultRequestHeaders.Add("bs-session-id", socket.GetSessionID());

            // The query asks for users ordered by user_id.
            HttpResponseMessage rp = hs.GetAsync("https://" + 환경설정변수.getInstance().서버아이피 + "/api/users?order_by=user_id:false").Result;

            // The grid is cleared before the status check, so a failed request leaves it empty.
            유저리스트.Rows.Clear();
            if (rp.IsSuccessStatusCode)
            {
                dynamic 유저해쉬 = JsonConvert.DeserializeObject(await rp.Content.ReadAsStringAsync());

                // The loop count comes from the reported total, and each row is read as rows[i].
                for (int 총수 = 유저해쉬.UserCollection.total, i = 0; i < 총수; i++)
                {
                    // Single quotes in the ID are doubled to fit the SQL literal, e.g. O'Neil
                    // becomes O''Neil.
                    DataTable dt = m_Conn.getData(string.Format("select * from 바이오인증 where 아이디 = '{0}'", 유저해쉬.UserCollection.rows[i].user_id.ToString().Replace("'", "''")));
                    // A local match makes the stored 회원휴대폰번호 both the shown phone and the one
                    // searched.
                    if (dt.Rows.Count > 0)
                    {
                        if (string.IsNullOrEmpty(검색어))
                        {
                            유저리스트.Rows.Add(유저해쉬.UserCollection.rows[i].user_id,
                                                유저해쉬.UserCollection.rows[i].name,
                                                dt.Rows[0]["회원휴대폰번호"].ToString());
                        }
                        else
                        {
                            // Matching is a plain substring test, so "010" matches any phone
                            // containing it.
                            if (((string)유저해쉬.UserCollection.rows[i].name).Contains(검색어) || dt.Rows[0]["회원휴대폰번호"].ToString().Contains(검색어))
                            {
                                유저리스트.Rows.Add(유저해쉬.UserCollection.rows[i].user_id,
                                                    유저해쉬.UserCollection.rows[i].name,
                                                    dt.Rows[0]["회원휴대폰번호"].ToString());
                            }
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(검색어))
                        {
                            유저리스트.Rows.Add(유저해쉬.UserCollection.rows[i].user_id,
                                                유저해쉬.UserCollection.rows[i].name,
                                                유저해쉬.UserCollection.rows[i].phone);
                        }
                        else
                        {
                            string 이름 = 유저해쉬.UserCollection.rows[i].name;
                            // A missing server phone becomes empty so Contains can still be
                            // called.
                            string 전화번호 = (string)유저해쉬.UserCollection.rows[i].phone ?? string.Empty;
                            if (이름.Contains(검색어) || 전화번호.Contains(검색어))
                            {
                                유저리스트.Rows.Add(유저해쉬.UserCollection.rows[i].user_id,
                                                    유저해쉬.UserCollection.rows[i].name,
                                                    유저해쉬.UserCollection.rows[i].phone);
                            }
                        }
                    }
                }
            }
            else
            {
                // The response's text form is logged after the failure message.
                이벤트리스트.Rows.Add("Listing Users Failed");
                이벤트리스트.Rows.Add(rp.ToString());
            }
        }
        #endregion
    }
}
