/*
 * Runs a Windows Forms agent that links a kiosk, a biometric server and a SQL Server table named
 * 바이오인증. In kiosk mode, Form_Load starts an async TCP connect. Each completed read parses one
 * pipe-separated command, acts on it through the server-side helpers and the database, writes back
 * a "command|OK|..." or "command|NOK|..." reply, and then queues the next read. A one-second
 * System.Timers.Timer watches the socket and reconnects; it shares bConnected and bConnecting with
 * the async callbacks, while the TcpClient itself lives in the 환경설정변수 singleton. A separate thread
 * probes the server over HTTPS until it answers, then opens a BSWebSocket, and the buttons and
 * grids offer listing and deletion by hand.
 */
using System;
using System.Data;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Text;
using System.Net.Http;
using System.IO;
using System.Collections.Concurrent;
using Suprema;

using System.Drawing.Imaging;
using Newtonsoft.Json;
using System.Linq;
using System.Threading;
using System.Net.NetworkInformation;
using message;
using System.Timers;

namespace BSControl
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Database connection, created and pointed at the configured server in Form_Load; the TCP
		/// read callback and button5 issue all their SQL through it.
		/// </summary>
		iDBConn m_Conn;

		// Socket Event
		private BSWebSocket socket;

		#region Recognition, Enrollment variables

		private UFScannerManager _mScannerManager = null;
		private UFScanner _scanner = null;
        private string _mStrError = null;
		private const int TimeoutLedScannerSuprema = 60000;

        private string _base64;
        private const int MAX_TEMPLATE_SIZE = 384;

        private byte[] byteData = new byte[1024];

        /// <summary>
        /// Thread running WebSocket; Form_Load and each button3 click start a new one and overwrite
        /// this reference.
        /// </summary>
        private System.Threading.Thread t1;

        //TCP 서버와 클라이언트 변수 선언
        private byte[] mRx;
        /// <summary>
        /// Read once from the 환경설정변수 singleton when the form is constructed, so every connect and
        /// reconnect of this form uses that value.
        /// </summary>
        private int nPort = 환경설정변수.getInstance().KIOSKTCP포트;
        /// <summary>
        /// Set true after a connect or a read completes and false when either fails; both the
        /// Connected property and the timer require it.
        /// </summary>
        private bool bConnected = false;
        /// <summary>
        /// True from the start of an async connect until onCompleteConnect finishes, so the timer
        /// does not begin a second connect while one is in flight.
        /// </summary>
        private bool bConnecting = false;
        /// <summary>
        /// Its interval and Elapsed handler are set in Form_Load, and only in kiosk mode;
        /// TCPClientStart starts it after the first BeginConnect.
        /// </summary>
        private System.Timers.Timer timer1 = new System.Timers.Timer();

        /// <summary>
        /// Reply bytes for the kiosk: every branch of the read callback sets them, and they are
        /// then handed to BeginWrite on the shared client.
        /// </summary>
        private byte[] tx;

        /// <summary>
        /// Time of the latest log entry; ms, its millisecond part, is appended after the seconds in
        /// event-list lines.
        /// </summary>
        private DateTime date_time;
        private int ms;


        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataGridView 유저리스트;
        private System.Windows.Forms.DataGridView 디바이스리스트;
        private System.Windows.Forms.DataGridView 이벤트리스트;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.DataGridViewTextBoxColumn 장치아이디;
        private System.Windows.Forms.DataGridViewTextBoxColumn 장치명;
        private System.Windows.Forms.DataGridViewTextBoxColumn 이벤트;
        private System.Windows.Forms.NotifyIcon Tray_Icon;
        private System.Windows.Forms.ContextMenuStrip Context_TrayIcon;
        private System.Windows.Forms.ToolStripMenuItem showToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.Button button7;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.DateTimePicker 만료시피커;
        private System.Windows.Forms.DateTimePicker 만료일피커;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox 휴대폰번호박스;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox 이름박스;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox 선택된회원박스;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.DateTimePicker 수정만료시피커;
        private System.Windows.Forms.DateTimePicker 수정만료일피커;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button button6;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox 검색박스;
        private System.Windows.Forms.Button 검색버튼;
        private System.Windows.Forms.DataGridViewTextBoxColumn 아이디;
        private System.Windows.Forms.DataGridViewTextBoxColumn 이름;
        private System.Windows.Forms.DataGridViewTextBoxColumn 휴대폰번호;
        private System.Windows.Forms.TextBox 선택된회원이름박스;
        private System.Windows.Forms.ComboBox comboBox1;

        /// <summary>
        /// True only when the singleton holds a client, that client's socket reports connected, and
        /// the callbacks have set bConnected; all three must hold.
        /// </summary>
        bool Connected
        {
            get
            {
                return 환경설정변수.getInstance().mTcpClient != null && 환경설정변수.getInstance().mTcpClient.Connected && bConnected;
            }
        }

		/// <summary>
		/// Builds the layout and calls LoadScannerSuprema. It then turns off the cross-thread
		/// control check, so the socket and timer callbacks can write to the grids and text boxes
		/// from their own threads.
		/// </summary>
		public Form1()
		{
			InitializeComponent();

            LoadScannerSuprema();
            Control.CheckForIllegalCrossThreadCalls = false;

            // comboBox1 starts at index 1 when a face enrollment device is configured, otherwise
            // at 0; button5 turns this index into the 인증구분 value of the row it deletes.
            if (!(string.IsNullOrEmpty(환경설정변수.getInstance().페이스등록디바이스)))
            {
                comboBox1.SelectedIndex = 1;
            }
            else
            {
                comboBox1.SelectedIndex = 0;
            }

            string ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            this.Text = "바이오인증 에이전트 (Ver " + ver + " )";
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null becomes an empty string through Convert.ToString.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        // KIOSK 통신용. 지우지 말 것 
        #region KIOSK 변수 및 함수

        public void TrayIcon_Load(Object sender, EventArgs e)
        {
            Tray_Icon.ContextMenuStrip = Context_TrayIcon;
        }

        /// <summary>
        /// Form_Resize is unsubscribed while the window is restored, so setting WindowState here
        /// does not call it; it is subscribed again afterwards.
        /// </summary>
        private void Tray_Icon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.Resize -= new EventHandler(this.Form_Resize);
            this.ShowInTaskbar = true;
            this.Visible = true;
            this.WindowState = FormWindowState.Normal;
            this.Resize += new EventHandler(this.Form_Resize);
        }

        /// <summary>
        /// Same restore as the tray double-click, reached from the tray menu.
        /// </summary>
        private void showToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Resize -= new EventHandler(this.Form_Resize);
            this.ShowInTaskbar = true;
            this.Visible = true;
            this.WindowState = FormWindowState.Normal;
            this.Resize += new EventHandler(this.Form_Resize);
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Closing the form raises Form_Closing, which closes the web socket.
            this.Close();
        }
        #endregion

        private void timer1_Elasped(object sender, EventArgs e)
        {
            // The timer is disabled while this handler runs so a slow poll or reconnect cannot
            // overlap the next 1000 ms tick. It is re-enabled in the finally, so an exception thrown
            // here does not leave the timer stopped.
            timer1.Enabled = false;
            try
            {
                // A failed read's catch clears bConnected, and the client's Connected does not set it back.
                bConnected &= 환경설정변수.getInstance().mTcpClient.Connected;
                // Poll waits 1000 microseconds; a socket that is readable yet has zero bytes
                // available means the peer closed. A reconnect starts when that holds, when the
                // socket no longer reports connected, or when bConnected is false, and only if no
                // connect is already in flight.
                if (((!(환경설정변수.getInstance().mTcpClient.Client.Poll(1000, System.Net.Sockets.SelectMode.SelectRead) && 환경설정변수.getInstance().mTcpClient.Client.Available == 0) && 환경설정변수.getInstance().mTcpClient.Client.Connected != false) == false || !bConnected) && !bConnecting)
                {
                    bConnecting = true;
                    // The old client is closed and a new one stored in the singleton before
                    // BeginConnect, so Connected and the reply code see the new client from this
                    // point on.
                    환경설정변수.getInstance().mTcpClient.Close();
                    환경설정변수.getInstance().mTcpClient = new System.Net.Sockets.TcpClient();
                    환경설정변수.getInstance().mTcpClient.BeginConnect(환경설정변수.getInstance().KIOSK서버아이피, nPort, onCompleteConnect, 환경설정변수.getInstance().mTcpClient);
                }
            }
            finally
            {
                timer1.Enabled = true;
            }
        }

        // KIOSK 통신용. 지우지 말 것 
        #region KIOSK 메소드
        void onCompleteConnect(IAsyncResult iar)
        {
            try
            {
                // The client arrives as the async state, so the callback finishes the connect it
                // was started for even if the singleton has been replaced since.
                TcpClient mTcpClient = (TcpClient)iar.AsyncState;
                // EndConnect throws when the connect failed; the catch clauses leave bConnected
                // false, and bConnecting is cleared below in every case, so the next tick can
                // retry.
                mTcpClient.EndConnect(iar);
                mRx = new byte[512];
                // A fresh 512-byte buffer is stored in mRx before the read; the read callback
                // decodes from this field, not from the async state.
                mTcpClient.GetStream().BeginRead(mRx, 0, mRx.Length, onCompleteReadFromServerStream, mTcpClient);

                bConnected = true;
            }
            catch (NullReferenceException)
            {
                bConnected = false;
            }
            catch (Exception)
            {
                bConnected = false;
            }

            bConnecting = false;
        }

        /// <summary>
        /// Finishes a reply write on the client passed as state; a failed write is only shown in a
        /// message box, and reconnecting is left to the timer.
        /// </summary>
        void onCompleteWriteToServer(IAsyncResult iar)
        {
            try
            {
                TcpClient mTcpClient = (TcpClient)iar.AsyncState;
                mTcpClient.GetStream().EndWrite(iar);


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Handles one kiosk message per completed read: it decodes, dispatches on the command
        /// name, replies on the shared client, and then queues the next read on the client that
        /// delivered this one.
        /// </summary>
        void onCompleteReadFromServerStream(IAsyncResult iar)
        {
            var tcpClient = (TcpClient)iar.AsyncState;
            DataTable dataTable = new DataTable();
            try
            {
                var n = tcpClient.GetStream().EndRead(iar);
                // Zero bytes means the peer closed the stream; no further read is queued, so this
                // client stays silent until the timer replaces it.
                if (n == 0)
                {
                    return;
                }
                // One read is taken as one whole message; Encoding.Default is used here and for
                // every reply. CR and LF are stripped, and the text is split on '|'.
                string msg = Encoding.Default.GetString(mRx, 0, n);

                var line = msg.Replace("\r", "").Replace("\n", "");
                string[] args = line.Split('|');

                이벤트리스트.Rows.Add(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss ") + ms.ToString() + " 바이오스타 사용자 생성 시작 자동");

                try
                {
                    // args[1] is the 인증구분 value in every command. For 회원등록, args[2] is the name
                    // and args[3] the phone number; for the other commands, args[2] is the phone
                    // number.
                    switch(args[0])
                    {
                        case "회원등록":
                            date_time = System.DateTime.Now;
                            ms = date_time.Millisecond;
                            이벤트리스트.Rows.Add(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss ") + msg);

                            // Picks the smallest id whose successor is free. With ids 1, 2, 3 and
                            // 5 the candidates are 4 and 6, so 4 is chosen; on an empty table min
                            // is NULL and ISNULL gives 1.
                            dataTable = m_Conn.getData("SELECT ISNULL(min(아이디+1), 1) AS 아이디 FROM 바이오인증 WHERE(아이디 + 1) NOT IN(SELECT 아이디 FROM 바이오인증)");

                            date_time = System.DateTime.Now;
                            ms = date_time.Millisecond;
                            이벤트리스트.Rows.Add(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss ") + ms.ToString() + " 바이오스타 사용자 생성 시작 자동");

                            // The name and phone number are shown in the form's entry boxes as the
                            // registration runs.
                            이름박스.Text = args[2];
                            휴대폰번호박스.Text = args[3];
                        
                            // "1" takes the fingerprint path; any other value takes the face path.
                            if(args[1].Equals("1"))
                            {
                                // Only -1 counts as failure to create the server user; any other
                                // result continues to the fingerprint capture.
                                if (CreateUserTask(dataTable.Rows[0][0].ToString(), args[2], args[3], "2030-12-31T23:59:59.00Z") == -1)
                                {

                                    // No user was made on the server, so no fingerprint is taken for it.
                                    tx = System.Text.Encoding.Default.GetBytes("회원등록|NOK|사용자 등록 실패");
                                }
                                else if (RegisterFingerPrint(dataTable.Rows[0][0].ToString()) == 1)
                                {
                                    // The row links the store code, the new id, the phone number
                                    // and the 인증구분 value; it is written only after the server user
                                    // and the fingerprint both succeeded.
                                    if(m_Conn.executeQuery("INSERT INTO 바이오인증(매장코드, 아이디, 회원휴대폰번호, 인증구분) VALUES('" + EscapeSql(환경설정변수.getInstance().매장코드) + "', " + string.Format("'{0}', ", dataTable.Rows[0][0]) + "'"+ EscapeSql(args[3]) + "', '" + EscapeSql(args[1]) + "')", true))
                                    {
                                        tx = System.Text.Encoding.Default.GetBytes("회원등록|OK|" + args[3]);
                                    }
                                    else
                                    {
                                        // The database write failed, so the server user just
                                        // created is deleted again, and no half-registered member
                                        // is left on the server.
                                        DeleteUsers(dataTable.Rows[0][0].ToString());
                                        tx = System.Text.Encoding.Default.GetBytes("회원등록|NOK|데이터베이스 저장 실패");
                                    }
                                }
                                else
                                {
                                    DeleteUsers(dataTable.Rows[0][0].ToString());
                                    tx = System.Text.Encoding.Default.GetBytes("회원등록|NOK|지문 등록 실패");
                                }
                            }
                            else
                            {
                                date_time = System.DateTime.Now;
                                ms = date_time.Millisecond;
                                이벤트리스트.Rows.Add(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss ") + ms.ToString() + " 바이오스타 얼굴인식 시작 자동");
                                // The face path calls no CreateUserTask here;
                                // ScanAndRegisterVisualFace gets the new id and true, while the
                                // 바이오인증변경 path passes false for an existing id.
                                if (ScanAndRegisterVisualFace(dataTable.Rows[0][0].ToString(), 환경설정변수.getInstance().페이스등록디바이스, true) == 1)
                                {
                                    date_time = System.DateTime.Now;
                                    ms = date_time.Millisecond;
                                    이벤트리스트.Rows.Add(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss ") + ms.ToString() + " 데이터베이스에 사용자 추가 자동");
                                    if (m_Conn.executeQuery("INSERT INTO 바이오인증(매장코드, 아이디, 회원휴대폰번호, 인증구분) VALUES('" + EscapeSql(환경설정변수.getInstance().매장코드) + "', " + string.Format("'{0}', ", dataTable.Rows[0][0]) + "'" + EscapeSql(args[3]) + "', '" + EscapeSql(args[1]) + "')", true))
                                    {
                                        tx = System.Text.Encoding.Default.GetBytes("회원등록|OK|" + args[3]);
                                    }
                                    else
                                    {
                                        // As in the fingerprint path, the server user is removed
                                        // when its database row cannot be written.
                                        DeleteUsers(dataTable.Rows[0][0].ToString());
                                        tx = System.Text.Encoding.Default.GetBytes("회원등록|NOK|데이터베이스 저장 실패");
                                    }
                                }
                                else
                                {
                                    DeleteUsers(dataTable.Rows[0][0].ToString());
                                    tx = System.Text.Encoding.Default.GetBytes("회원등록|NOK|페이스 등록 실패");
                                }
                            }
                            break;
                        case "기한연장":
                            // The member is found by phone number, store code and biometric type
                            // together. If no row matches, Rows[0] throws, and the catch after the
                            // switch answers NOK.
                            dataTable = m_Conn.getData("select * from 바이오인증 where 회원휴대폰번호 = '" + EscapeSql(args[2]) + "' AND 매장코드 = '" + EscapeSql(환경설정변수.getInstance().매장코드) + "' AND 인증구분 = '" + EscapeSql(args[1]) + "'");
                            // args[3] is split at its single space into a date part D and a time
                            // part T, and becomes D + "T" + T + ".00Z"; a value without a space
                            // throws and is answered NOK by the catch.
                            if (UpdateUser(dataTable.Rows[0]["아이디"].ToString(), args[3].Split(' ')[0] + "T" + args[3].Split(' ')[1] + ".00Z") == 1)
                            {
                                tx = System.Text.Encoding.Default.GetBytes("기한연장|OK|" + args[2]);
                            }
                            else
                            {
                                tx = System.Text.Encoding.Default.GetBytes("기한연장|NOK|기한연장 실패");
                            }
                            break;
                        // Looks up the member the same way as 기한연장, then captures a new
                        // fingerprint or face for the existing id; no database row is changed.
                        case "바이오인증변경":
                            dataTable = m_Conn.getData("select * from 바이오인증 where 회원휴대폰번호 = '" + EscapeSql(args[2]) + "' AND 매장코드 = '" + EscapeSql(환경설정변수.getInstance().매장코드) + "' AND 인증구분 = '" + EscapeSql(args[1]) + "'");
                            if (args[1].Equals("1"))
                            {
                                if(RegisterFingerPrint(dataTable.Rows[0]["아이디"].ToString()) == 1)
                                {
                                    tx = System.Text.Encoding.Default.GetBytes("바이오인증변경|OK|" + args[2]);
                                }
                                else
                                {
                                    tx = System.Text.Encoding.Default.GetBytes("바이오인증변경|NOK|바이오인증변경 실패");
                                }
                            }
                            else
                            {
                                if (ScanAndRegisterVisualFace(dataTable.Rows[0]["아이디"].ToString(), 환경설정변수.getInstance().페이스등록디바이스, false) == 1)
                                {
                                    tx = System.Text.Encoding.Default.GetBytes("바이오인증변경|OK|" + args[2]);
                                }
                                else
                                {
                                    tx = System.Text.Encoding.Default.GetBytes("바이오인증변경|NOK|바이오인증변경 실패");
                                }
                            }
                            break;
                            case "회원삭제":
                            dataTable = m_Conn.getData("select * from 바이오인증 where 회원휴대폰번호 = '" + EscapeSql(args[2]) + "' AND 매장코드 = '" + EscapeSql(환경설정변수.getInstance().매장코드) + "' AND 인증구분 = '" + EscapeSql(args[1]) + "'");
                            // The server user is deleted first; the database row is removed only
                            // after that succeeds, and the OK reply does not depend on the row
                            // delete.
                            if (DeleteUsers(dataTable.Rows[0]["아이디"].ToString()) == 1)
                            {
                                tx = System.Text.Encoding.Default.GetBytes("회원삭제|OK|" + args[2]);
                                m_Conn.executeQuery("DELETE FROM 바이오인증 where 회원휴대폰번호 = '" + EscapeSql(args[2]) + "' AND 매장코드 = '" + EscapeSql(환경설정변수.getInstance().매장코드) + "' AND 인증구분 = '" + EscapeSql(args[1]) + "'", true);
                            }
                            else
                            {
                                tx = System.Text.Encoding.Default.GetBytes("회원삭제|NOK|회원삭제 실패");
                            }
                            break;
                        default:
                            // An unknown command is echoed back with NOK, so the kiosk can match
                            // the reply to its request.
                            tx = System.Text.Encoding.Default.GetBytes(args[0] + "|NOK|메시지 파싱 실패");
                            break;
                    }
                }
                catch (Exception)
                {
                    // A member the table does not hold, or a message with too few fields, throws above. It is
                    // answered with NOK, and the next read is still queued on this connection.
                    tx = System.Text.Encoding.Default.GetBytes(args[0] + "|NOK|" + args[0] + " 실패");
                }

                

                try
                {
                    // The reply goes to the singleton's current client, not to the tcpClient that
                    // delivered the request; write errors are swallowed, and the read loop
                    // continues below.
                    if (환경설정변수.getInstance().mTcpClient != null && 환경설정변수.getInstance().mTcpClient.Client.Connected == true)
                    {
                        환경설정변수.getInstance().mTcpClient.GetStream().BeginWrite(tx, 0, tx.Length, onCompleteWriteToServer, 환경설정변수.getInstance().mTcpClient);
                    }
                }
                catch (Exception)
                {
                }
                // A new buffer and read are queued for the next message; setting bConnected here
                // marks the connection live again after a completed exchange.
                mRx = new byte[512];
                tcpClient.GetStream().BeginRead(mRx, 0, mRx.Length, onCompleteReadFromServerStream, tcpClient);
                bConnected = true;
            }
            catch (Exception)
            {
                // EndRead or the new BeginRead failed; no read is queued, and clearing bConnected
                // makes the next timer tick reconnect.
                bConnected = false;
            }
        }

        /// <summary>
        /// Starts the first kiosk connection: it returns early when already connected, and also
        /// when the configured address is not a literal IP. In that case the timer is never
        /// started, so no reconnects follow.
        /// </summary>
        private void TCPClientStart()
        {
            if (환경설정변수.getInstance().mTcpClient != null && Connected)
            {
                return;
            }

            try
            {
                // 입력받은 IP 주소의 유효 여부
                IPAddress SERVERIP = null;

                // 유효하지 않은 IP일 경우
                if (!IPAddress.TryParse(환경설정변수.getInstance().KIOSK서버아이피, out SERVERIP))
                {
                    return;
                }

                // Marked as connecting before the connect starts, so a connect that completes at once
                // clears it, and the first tick does not begin a second connect.
                bConnecting = true;
                환경설정변수.getInstance().mTcpClient = new TcpClient();
                // timer1 starts only after the connect has begun, so from then on each tick can
                // check this client.
                환경설정변수.getInstance().mTcpClient.BeginConnect(SERVERIP, nPort, onCompleteConnect, 환경설정변수.getInstance().mTcpClient);
                timer1.Start();
            }
            catch (Exception err)
            {
                bConnected = false;

                MessageBox.Show(err.Message);
            }
        }
        #endregion

        /// <summary>
        /// Columns take 30%, 30% and 40% of the grid width; at 500 pixels that is 150, 150 and 200,
        /// and Fill on the last column takes any remainder.
        /// </summary>
        private void 유저리스트_SizeChanged(object sender, EventArgs e)
        {
            유저리스트.Columns[0].Width = (int)(유저리스트.Width * 0.3);
            유저리스트.Columns[1].Width = (int)(유저리스트.Width * 0.3);
            유저리스트.Columns[2].Width = (int)(유저리스트.Width * 0.4);
            유저리스트.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }

        /// <summary>
        /// Both columns are sized from 유저리스트's width, 30% and 70%, with Fill on the second.
        /// </summary>
        private void 디바이스리스트_SizeChanged(object sender, EventArgs e)
        {
            디바이스리스트.Columns[0].Width = (int)(유저리스트.Width * 0.3);
            디바이스리스트.Columns[1].Width = (int)(유저리스트.Width * 0.7);
            디바이스리스트.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }

        private void 이벤트리스트_SizeChanged(object sender, EventArgs e)
        {
            이벤트리스트.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }

        /// <summary>
        /// socket is null until WebSocket has reached the server, so the check avoids closing one
        /// that was never made.
        /// </summary>
        private void Form_Closing(Object sender, FormClosingEventArgs e)
        {
            if (socket != null)
            {
                socket.close();
            }
        }

        /// <summary>
        /// The kiosk TCP link, the tray wiring and the hidden start are set up only when 프로그램종류 is
        /// "0"; the database, the grids and the web socket thread are set up in every mode.
        /// </summary>
        private void Form_Load(Object sender, EventArgs e)
        {
            // Bounds each HTTPS probe in Get to three seconds, after which it counts as a failure.
            httpClient.Timeout = System.TimeSpan.FromSeconds(3);

            // KIOSK 내장 소스입니다. 건드리지 마세요
            #region KIOSK 내장 소스입니다. 건드리지 마세요

            if (환경설정변수.getInstance().프로그램종류.Equals("0"))
            {
                // Blocks the UI thread for three seconds before the first TCP connect.
                Thread.Sleep(3000);
                // TCP/IP 타이머 및 주기설정
                timer1.Interval = 1000;
                // Each tick polls the socket and reconnects if needed, once a second.
                timer1.Elapsed += new ElapsedEventHandler(timer1_Elasped);

                // Starts the connect; by this point the timer interval and handler are already in
                // place.
                TCPClientStart();

                // 폼로드 이벤트 처리를 위한 델리게이트 생성
                this.Load += new EventHandler(TrayIcon_Load);

                // 트레이아이콘 관련 이벤트 추가
                Tray_Icon.MouseClick += new MouseEventHandler(this.Tray_Icon_MouseClick);
                // Tray events are wired only in kiosk mode, where the form starts hidden and the
                // tray icon is the way to show it.
                Tray_Icon.MouseDoubleClick += new MouseEventHandler(this.Tray_Icon_MouseDoubleClick);

                // 트레이 아이콘의 ContextMenu의 이벤트 추가
                showToolStripMenuItem.Click += new EventHandler(showToolStripMenuItem_Click);
                exitToolStripMenuItem.Click += new EventHandler(exitToolStripMenuItem_Click);

                // 프로그램창이 처음 시작될때 TaskbarTray에 보여지지 않게 함
                this.ShowInTaskbar = false;
                // 폼을 보여지지 않게 함
                this.Visible = false;
                // 폼 윈도우를 최소화 상태로 보여짐
                this.WindowState = FormWindowState.Minimized;
            }

            #endregion

            m_Conn = new MssqlCon();
            // Connects to port 1433 with the kiosk database settings from the singleton.
            m_Conn.setDB(환경설정변수.getInstance().KIOSK디비서버아이피, 환경설정변수.getInstance().KIOSK디비명, 환경설정변수.getInstance().KIOSK디비접속아이디, 환경설정변수.getInstance().KIOSK디비접속비번, "1433", 15);

            try
            {
                // When the table is empty, a placeholder row with id 1 is inserted, so the next id
                // chosen for 회원등록 starts at 2; any error here is ignored.
                if(m_Conn.getCount("바이오인증", "") == 0)
                {
                    m_Conn.executeQuery("INSERT INTO 바이오인증(매장코드, 아이디, 회원휴대폰번호, 인증구분, 본점송신여부) VALUES('" + EscapeSql(환경설정변수.getInstance().매장코드) + "', '1', '010-0000-0000', '1', '0')", true);
                }
            }
            catch(Exception)
            {
                
            }

            유저리스트.SizeChanged += new System.EventHandler(this.유저리스트_SizeChanged);
            디바이스리스트.SizeChanged += new System.EventHandler(this.디바이스리스트_SizeChanged);
            이벤트리스트.SizeChanged += new System.EventHandler(this.이벤트리스트_SizeChanged);

            // Initial widths use the same 30/30/40 split as the SizeChanged handler, which only
            // runs on later size changes.
            유저리스트.Columns[0].Width = (int)(유저리스트.Width * 0.3);
            유저리스트.Columns[1].Width = (int)(유저리스트.Width * 0.3);
            유저리스트.Columns[2].Width = (int)(유저리스트.Width * 0.4);
            유저리스트.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            유저리스트.CurrentCell = null;
            유저리스트.ClearSelection();

            // First throws when the grid holds no VScrollBar control.
            유저리스트.Controls.OfType<VScrollBar>().First().Visible = true;
            유저리스트.ColumnHeadersDefaultCellStyle.Font = new Font("굴림", 그리드뷰헤더폰트사이즈);
            유저리스트.DefaultCellStyle.Font = new Font("굴림", 그리드뷰리스트폰트사이즈);
            유저리스트.DefaultCellStyle.ForeColor = Color.Black;
            유저리스트.DefaultCellStyle.BackColor = Form1.colorLightYellow;
            유저리스트.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
            유저리스트.DefaultCellStyle.SelectionBackColor = Form1.colorLightGreen;
            유저리스트.ColumnHeadersDefaultCellStyle.ForeColor = Color.Black;
            유저리스트.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
            유저리스트.ColumnHeadersDefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
            유저리스트.ColumnHeadersDefaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Control;
            유저리스트.EnableHeadersVisualStyles = false;
            유저리스트.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            디바이스리스트.Columns[0].Width = (int)(유저리스트.Width * 0.3);
            디바이스리스트.Columns[1].Width = (int)(유저리스트.Width * 0.7);
            디바이스리스트.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            디바이스리스트.CurrentCell = null;
            디바이스리스트.ClearSelection();

            디바이스리스트.Controls.OfType<VScrollBar>().First().Visible = true;
            디바이스리스트.ColumnHeadersDefaultCellStyle.Font = new Font("굴림", 그리드뷰헤더폰트사이즈);
            디바이스리스트.DefaultCellStyle.Font = new Font("굴림", 그리드뷰리스트폰트사이즈);
            디바이스리스트.DefaultCellStyle.ForeColor = Color.Black;
            디바이스리스트.DefaultCellStyle.BackColor = Form1.colorLightYellow;
            디바이스리스트.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
            디바이스리스트.DefaultCellStyle.SelectionBackColor = Form1.colorLightGreen;
            디바이스리스트.ColumnHeadersDefaultCellStyle.ForeColor = Color.Black;
            디바이스리스트.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
            디바이스리스트.ColumnHeadersDefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
            디바이스리스트.ColumnHeadersDefaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Control;
            디바이스리스트.EnableHeadersVisualStyles = false;
            디바이스리스트.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            이벤트리스트.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            이벤트리스트.CurrentCell = null;
            이벤트리스트.ClearSelection();

            이벤트리스트.Controls.OfType<VScrollBar>().First().Visible = true;
            이벤트리스트.ColumnHeadersDefaultCellStyle.Font = new Font("굴림", 그리드뷰헤더폰트사이즈);
            이벤트리스트.DefaultCellStyle.Font = new Font("굴림", 그리드뷰리스트폰트사이즈);
            이벤트리스트.DefaultCellStyle.ForeColor = Color.Black;
            이벤트리스트.DefaultCellStyle.BackColor = Form1.colorLightYellow;
            이벤트리스트.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
            이벤트리스트.DefaultCellStyle.SelectionBackColor = Form1.colorLightGreen;
            이벤트리스트.ColumnHeadersDefaultCellStyle.ForeColor = Color.Black;
            이벤트리스트.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
            이벤트리스트.ColumnHeadersDefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
            이벤트리스트.ColumnHeadersDefaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Control;
            이벤트리스트.EnableHeadersVisualStyles = false;
            이벤트리스트.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            // The probe and web socket run on their own thread, so their waits do not block
            // Form_Load.
            t1 = new System.Threading.Thread(new ThreadStart(WebSocket));

            t1.Start();

            Console.Write("new Thread(new ThreadStart(WebSocket));");

            // Default expiry for manual registration; the edit pickers default to three years from
            // today.
            만료일피커.Value = Convert.ToDateTime("2030-12-31");
            만료시피커.Value = Convert.ToDateTime("23:59:59");
            수정만료일피커.Value = DateTime.Today.AddYears(3);

            date_time = System.DateTime.Now;
            ms = date_time.Millisecond;
            이벤트리스트.Rows.Add(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss ") + ms.ToString() + " 바이오스타 시작");

        }

        /// <summary>
        /// Sends post_data as a form-urlencoded POST over HTTP/1.0 without keep-alive and returns
        /// the response body.
        /// </summary>
        public string Https(string url, string post_data)
        {
            HttpWebRequest Req = (HttpWebRequest)WebRequest.Create(url);

            Req.KeepAlive = false;
            Req.ProtocolVersion = HttpVersion.Version10;
            Req.Method = "POST";

            // ASCII encoding turns any non-ASCII character in post_data into '?'.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(post_data);

            Req.ContentType = "application/x-www-form-urlencoded";
            Req.ContentLength = bytes.Length;

            Stream os = Req.GetRequestStream();
            os.Write(bytes, 0, bytes.Length); //Push it out there
            os.Close();

            // GetResponse throws a WebException for an error status, so this method returns only
            // for successful responses.
            System.Net.HttpWebResponse resp = (System.Net.HttpWebResponse)Req.GetResponse();

            // The reader starts from UTF-8 but switches if the body begins with a byte order mark.
            var result = new StreamReader(resp.GetResponseStream(), System.Text.Encoding.GetEncoding("UTF-8"), true).ReadToEnd();
            resp.Close();

            return result;
        }

       
        private void Tray_Icon_MouseClick(object sender, MouseEventArgs e)
        {
            // 트레이 아이콘에 대한 마우스클릭 이벤트 처리
            if (e.Button == MouseButtons.Right)
            {
                Tray_Icon.ContextMenuStrip = Context_TrayIcon;
                // NotifyIcon only shows its strip on its own terms, so the non-public
                // ShowContextMenu is invoked through reflection to show it right away on right
                // click. Where the framework has no such method (Mono), the NotifyIcon shows its own
                // ContextMenuStrip, which the layout sets.
                typeof(NotifyIcon).GetMethod("ShowContextMenu", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.Invoke(Tray_Icon, null);
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            ListUsers(null);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            ListDevices();
        }

        /// <summary>
        /// Each click starts another WebSocket thread, and t1 is pointed at the new one.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            t1 = new System.Threading.Thread(new ThreadStart(WebSocket));

            t1.Start();
        }

        /// <summary>
        /// Waits for the server's HTTPS root to answer, then connects a BSWebSocket with the
        /// configured login and routes its data to DataRecevieEvent.
        /// </summary>
        private async void WebSocket()
        {
			int connCount = 0;
			// Get returns 0 on any failure, so the loop repeats until a request succeeds.
			while (await Get("https://" + 환경설정변수.getInstance().서버아이피 + "/")== 0)
			{
				connCount++;

				// connCount is never reset, so once it reaches alarmCount, every further failure
				// asks the user again.
				if(connCount >= alarmCount)
				{
					if (MessageBox.Show("바이오스타 서버에 접속할수 없습니다.\n프로그램을 재실행 하시겠습니까?", "바이오스타 접속 실패", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                    {
                        // Restart launches a new instance, and Exit(0) ends this one at once.
                        Application.Restart();
                        Environment.Exit(0);

                    }
                    else
					{
						// Answering No ends the thread without creating a socket; button3 can try
						// again.
						return;
					}

                }
				// 100 ms between probes, on top of each probe's timeout of up to three seconds.
				Thread.Sleep(100);
			}

            // A socket from an earlier 연결 is closed before it is replaced.
            socket?.close();
            socket = new BSWebSocket();
            // Login data and the database connection are handed over before Method connects, and
            // the data handler is attached before then as well.
            socket.SetLoginData(환경설정변수.getInstance().서버접속아이디, 환경설정변수.getInstance().서버접속비번, m_Conn);
            socket.DataPassEvent += new BSWebSocket.DataPassEventHandler(this.DataRecevieEvent);
            socket.Method(환경설정변수.getInstance().서버아이피);

            // The first connection is closed after 300 ms, and a second is opened one second
            // later.
            Thread.Sleep(300);
            socket.close();
            Thread.Sleep(1000);
            socket.Method(환경설정변수.getInstance().서버아이피);
        }

        /// <summary>
        /// Returns 1 when the URL answers with a success status and its body has been read,
        /// otherwise 0.
        /// </summary>
        private async Task<int> Get(string url)
        {
            try
            {
                var response = await httpClient.GetAsync(url);

                // A non-success status throws HttpRequestException, which maps to 0; the client's
                // timeout surfaces as TaskCanceledException.
                response.EnsureSuccessStatusCode();

                var responseText = await response.Content.ReadAsStringAsync();
				return 1;
            }
            catch (TaskCanceledException)
            {
				return 0;
			}
            catch (HttpRequestException)
            {
				return 0;
			}
			catch (Exception)
			{
				return 0;
			}
		}

        private void button5_Click(object sender, EventArgs e)
        {

            // 선택된회원박스 holds the selected member's name for display, and its Tag holds the id that
            // the delete uses.
            if (string.IsNullOrEmpty(선택된회원박스.Text))
            {
                MessageBox.Show("선택된 회원이 없습니다.");
                return;
            }
            else
            {
                // The 인증구분 value comes from the combo box position: index 0 gives '1' for
                // fingerprint and index 1 gives '2'. This must stay in step with the values the
                // kiosk sends in args[1]. The database row is deleted only when the server delete
                // succeeds.
                if (DeleteUsers(선택된회원박스.Tag.ToString()) == 1)
                {
                    m_Conn.executeQuery("DELETE FROM 바이오인증 where 아이디 = '" + EscapeSql(선택된회원박스.Tag.ToString()) + "' AND 매장코드 = '" + EscapeSql(환경설정변수.getInstance().매장코드) + "' "+ string.Format("AND 인증구분 = '{0}'",comboBox1.SelectedIndex + 1), true);
                }

                // The selection is cleared whether or not the delete succeeded.
                선택된회원박스.Tag = "";
                선택된회원박스.Text = "";
            }

        }
    }
}
