/*
 * Logs in to the server over HTTPS, opens a WebSocket to its /wsapi endpoint and starts the event
 * feed, then reads events on a background task. Method blocks its caller until all three steps are
 * done or one has failed; only the reading continues afterwards. SetLoginData must come first,
 * since Method sends whatever credentials it finds. The sessionId and webSocket fields are shared
 * between Method, Receive and close. Receive compares its socket with webSocket to tell whether it
 * has been replaced or closed, and close clears the field before tearing the socket down.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BSControl;

namespace message
{
    /// <summary>
    /// 바이오스타 서버 로그인과 이벤트 웹소켓. 로그인하고 이벤트 수신을 시작하면 ("C","1"),
    /// 이벤트마다 ("E", 이벤트 JSON), 실패하면 ("E", 실패 내용)을 DataPassEvent로 넘긴다.
    /// </summary>
    public class BSWebSocket
    {
        public delegate void DataPassEventHandler(string type, string data);

        public event DataPassEventHandler DataPassEvent;

        private string loginId;
        private string password;
        /// <summary>
        /// Set only after a login succeeds; it keeps that value even if the WebSocket or
        /// event-start step fails later.
        /// </summary>
        private string sessionId;
        /// <summary>
        /// The socket currently owned by this object. Receive checks it to decide whether a read
        /// error is worth reporting.
        /// </summary>
        private ClientWebSocket webSocket;

        /// <summary>
        /// Only stores the credentials; nothing is sent until Method runs. If this is never called,
        /// the login body contains empty strings, because concatenating null gives "".
        /// </summary>
        public void SetLoginData(string loginId, string password, iDBConn conn)
        {
            this.loginId = loginId;
            this.password = password;
        }

        /// <summary>
        /// Null until the first successful login.
        /// </summary>
        public string GetSessionID()
        {
            return sessionId;
        }

        /// <summary>
        /// 로그인, 웹소켓 연결, 이벤트 시작까지 마치고 돌아온다. 수신은 백그라운드에서 계속된다.
        /// </summary>
        public void Method(string server)
        {
            // Every async call here is waited on with .Result or .Wait(), so the caller's thread
            // is held throughout. Any exception, wrapped in AggregateException or not, ends in the
            // catch below.
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string body = "{\"User\":{\"login_id\":\"" + loginId + "\",\"password\":\"" + password + "\"}}";
                    HttpResponseMessage response = client.PostAsync("https://" + server + "/api/login", new StringContent(body, Encoding.UTF8, "application/json")).Result;
                    // A success status without the bs-session-id header also counts as a refusal.
                    // The message carries the numeric status, such as 401.
                    if (!response.IsSuccessStatusCode || !response.Headers.Contains("bs-session-id"))
                    {
                        Pass("E", "바이오스타 로그인 실패: " + (int)response.StatusCode);
                        return;
                    }
                    sessionId = response.Headers.GetValues("bs-session-id").First();

                    ClientWebSocket ws = new ClientWebSocket();
                    ws.ConnectAsync(new Uri("wss://" + server + "/wsapi"), CancellationToken.None).Wait();
                    // The first frame sent on the socket is the text "bs-session-id=<id>", which
                    // ties the socket to this login session.
                    ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("bs-session-id=" + sessionId)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                    // Stored only after both the connect and the first send have completed. If
                    // either throws, the field keeps its previous socket.
                    webSocket = ws;

                    // From here on, requests from this client carry the session header; the login
                    // request above went out without it.
                    client.DefaultRequestHeaders.Add("bs-session-id", sessionId);
                    response = client.PostAsync("https://" + server + "/api/events/start", new StringContent("{\"Query\":{}}", Encoding.UTF8, "application/json")).Result;
                    // If this fails, the socket stays stored in webSocket with no receive loop
                    // running; close still shuts it.
                    if (!response.IsSuccessStatusCode)
                    {
                        Pass("E", "바이오스타 이벤트 시작 실패: " + (int)response.StatusCode);
                        return;
                    }
                    // Receive runs on the thread pool, so its events are raised on that thread.
                    // They can arrive before the ("C","1") notice that follows.
                    Task.Run(() => Receive(ws));
                    Pass("C", "1");
                }
            }
            catch (Exception ex)
            {
                // GetBaseException unwraps the AggregateException from .Result or .Wait() to the
                // innermost cause, such as the socket or TLS error.
                Pass("E", "바이오스타 연결 실패: " + ex.GetBaseException().Message);
            }
        }

        private async Task Receive(ClientWebSocket ws)
        {
            // A message longer than the buffer arrives over several reads. For example, a
            // 20000-byte message is read as 8192 + 8192 + 3616 bytes, and its text is passed on
            // once, when EndOfMessage is set.
            byte[] buffer = new byte[8192];
            StringBuilder text = new StringBuilder();
            try
            {
                // The loop ends once the state leaves Open, for instance after close() or a close
                // from the server.
                while (ws.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    // A close frame ends the loop without telling the subscriber.
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    if (result.EndOfMessage)
                    {
                        Pass("E", text.ToString());
                        text.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // After close() has cleared webSocket, or a later Method has replaced it, the
                // exception from the aborted read is dropped. Errors are shown only for the live
                // socket. An exception thrown by a subscriber inside Pass also lands here and ends
                // the loop.
                if (ws == webSocket)
                {
                    Pass("E", "바이오스타 이벤트 수신 실패: " + ex.GetBaseException().Message);
                }
            }
        }

        public void close()
        {
            // The field is cleared before the socket is closed, so Receive already sees a mismatch
            // when its read fails. A second close call then finds null and does nothing.
            ClientWebSocket ws = webSocket;
            webSocket = null;
            if (ws != null)
            {
                try
                {
                    // Waits at most one second for the close handshake. Any exception, including
                    // the one from a socket that is not open, is ignored, so Dispose still runs.
                    ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(1000);
                }
                catch (Exception)
                {
                }
                ws.Dispose();
            }
        }

        // 받을 창이 없으면 (닫혔거나 키오스크 모드에서 숨겨져 핸들이 없을 때) 그 알림은 버린다
        private void Pass(string type, string data)
        {
            try
            {
                // With no subscriber nothing happens. Exceptions other than
                // InvalidOperationException reach the caller; from Method that means its catch,
                // which calls Pass again.
                DataPassEvent?.Invoke(type, data);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
