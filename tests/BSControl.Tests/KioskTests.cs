/*
 * Checks the program's kiosk link: the program dials the loopback listener kept by this class,
 * each test accepts that connection, and pipe-separated commands sent over it must get
 * pipe-separated answers, with their effects checked on the user server and the 바이오인증 table
 * through Server. Start launches the program from a settings file with 프로그램종류 "0" and waits for
 * both the connection and a ready main window. Tests then drop the connection or use the tray menu
 * to check reconnecting, hiding and exiting.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace BSControl.Tests
{
    /// <summary>The kiosk program's side: a TCP server on 4501 that the agent connects to.</summary>
    public class KioskTests
    {
        /// <summary>
        /// Sends one newline-terminated UTF-8 command and returns only what a single Read call
        /// delivers, at most 512 bytes. A closed peer gives an empty string. No data within 20
        /// seconds throws IOException, which the reconnect test catches.
        /// </summary>
        private static string Ask(TcpClient kiosk, string command)
        {
            var stream = kiosk.GetStream();
            var bytes = Encoding.UTF8.GetBytes(command + "\n");
            stream.Write(bytes, 0, bytes.Length);
            var answer = new byte[512];
            stream.ReadTimeout = 20000;
            return Encoding.UTF8.GetString(answer, 0, stream.Read(answer, 0, answer.Length));
        }

        /// <summary>
        /// One listener shared by every test in the class, so each Start accepts a fresh connection
        /// from the same port; tests run one at a time under the assembly attribute in Ui.cs.
        /// </summary>
        private static readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 4501);

        /// <summary>
        /// Starts the listener before any test runs so the program's first connect finds it open;
        /// it is never stopped.
        /// </summary>
        static KioskTests()
        {
            listener.Start();
        }

        /// <summary>Starts the program as the start command does, with 프로그램종류 0 saved, and takes its connection.</summary>
        private static (Form1, TcpClient) Start()
        {
            // Shop "0001" matches the rows Server.Table inserts, and the empty device list leaves
            // no gates configured.
            Ui.Main(Ui.SettingsFile("0", "0001", ""));
            var form = Ui.Window<Form1>();
            var accept = listener.AcceptTcpClientAsync();
            // The program must connect within 10 seconds or the test fails here.
            Assert.True(accept.Wait(10000));
            Ui.Until(() => Ui.Get<Button>(form, "button1").Enabled, 20);
            // Same settle time Ui.Connect allows for the server link to reconnect once.
            System.Threading.Thread.Sleep(2000);
            return (form, accept.Result);
        }

        [Fact]
        public void HidesToTrayAndReconnectsWhenTheKioskDrops()
        {
            Server.Table();
            var (form, kiosk) = Start();
            Assert.False(form.Visible);
            Assert.False(form.ShowInTaskbar);
            // No second connection is queued, so the program holds exactly one link while it runs
            // hidden.
            Assert.False(listener.Pending());

            kiosk.Close();
            // a connection made while the last one was still being polled may be dropped and made again
            string answer = null;
            // Up to three accepts: if Ask throws IOException, answer stays null and the loop takes
            // the next connection the program makes.
            for (int i = 0; i < 3 && answer == null; i++)
            {
                var again = listener.AcceptTcpClientAsync();
                Assert.True(again.Wait(10000));
                try
                {
                    answer = Ask(again.Result, "X");
                }
                catch (System.IO.IOException)
                {
                }
            }
            // A bare command with no fields gets NOK with the parse-failure text.
            Assert.Equal("X|NOK|메시지 파싱 실패", answer);
            Ui.Close(form);
        }

        [Fact]
        public void KioskCommandsAreCarriedOutAndAnswered()
        {
            // User 1 is taken, so the first registration below lands on id 2 and the second on id
            // 3.
            Server.Table((1, "010-0000-0000", "1"));
            var (form, kiosk) = Start();

            // The second field picks the method: 1 stores fingerprint templates, 2 face
            // credentials plus a 바이오인증 row with 인증구분 '2'.
            Assert.Equal("회원등록|OK|010-1111-1111", Ask(kiosk, "회원등록|1|지문회원|010-1111-1111"));
            Assert.NotNull(Server.User("2")["fingerprint_templates"]);
            Assert.Equal("회원등록|OK|010-2222-2222", Ask(kiosk, "회원등록|2|얼굴회원|010-2222-2222"));
            Assert.NotNull(Server.User("3")["credentials"]);
            Assert.Equal(1, Server.Db().getCount("바이오인증", "아이디 = 3 AND 인증구분 = '2' AND 회원휴대폰번호 = '010-2222-2222'"));

            // The member is found by phone, and the date comes back from the server as ISO text
            // with ".00Z", as Server.Users keeps it unparsed.
            Assert.Equal("기한연장|OK|010-1111-1111", Ask(kiosk, "기한연장|1|010-1111-1111|2032-03-04 05:06:07"));
            Assert.Equal("2032-03-04T05:06:07.00Z", (string)Server.User("2")["expiry_datetime"]);

            Assert.Equal("바이오인증변경|OK|010-2222-2222", Ask(kiosk, "바이오인증변경|2|010-2222-2222"));

            // Deletion removes both the server user and every 바이오인증 row with that id.
            Assert.Equal("회원삭제|OK|010-1111-1111", Ask(kiosk, "회원삭제|1|010-1111-1111"));
            Assert.Null(Server.User("2"));
            Assert.Equal(0, Server.Db().getCount("바이오인증", "아이디 = 2"));

            // An unknown face device makes face registration fail, answered NOK on the same
            // connection.
            환경설정변수.getInstance().페이스등록디바이스 = "99";
            Assert.Equal("회원등록|NOK|페이스 등록 실패", Ask(kiosk, "회원등록|2|실패회원|010-3333-3333"));

            // a member the table doesn't hold is answered NOK, and the same connection is read again
            Assert.Equal("기한연장|NOK|기한연장 실패", Ask(kiosk, "기한연장|1|010-0000-9999|2031-12-31 23:59:59"));
            // An unknown command word also gets the parse-failure answer.
            Assert.Equal("뭐지|NOK|메시지 파싱 실패", Ask(kiosk, "뭐지|1"));

            kiosk.Close();
            Ui.Close(form);
        }

        [Fact]
        public void TrayShowsTheWindowAndExitCloses()
        {
            Server.Table();
            var (form, kiosk) = Start();
            var show = Ui.Get<ToolStripMenuItem>(form, "showToolStripMenuItem");
            // Menu clicks go through Invoke because the form lives on the program's own UI thread.
            form.Invoke(new Action(show.PerformClick));
            Assert.True(form.Visible);
            Assert.Equal(FormWindowState.Normal, form.WindowState);

            Ui.Call(form, "Tray_Icon_MouseDoubleClick", null, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
            Assert.True(form.Visible);
            // a right click leaves the menu to the NotifyIcon where the framework has no ShowContextMenu
            Ui.Call(form, "Tray_Icon_MouseClick", null, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));

            bool trayDisposed = false;
            // The tray icon has to be disposed when exit closes the window, or it would stay in
            // the notification area.
            Ui.Get<NotifyIcon>(form, "Tray_Icon").Disposed += (s, e) => trayDisposed = true;
            form.Invoke(new Action(Ui.Get<ToolStripMenuItem>(form, "exitToolStripMenuItem").PerformClick));
            Ui.Until(() => form.IsDisposed);
            Assert.True(trayDisposed);
            // timer1 outlives the window (see Ui.Close); stopped so it does not keep reconnecting
            // during later tests.
            Ui.Get<System.Timers.Timer>(form, "timer1").Stop();
            kiosk.Close();
        }
    }
}
