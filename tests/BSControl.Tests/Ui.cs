/*
 * Test plumbing for a WinForms program: windows run on separate STA threads, private fields and
 * handlers are reached by reflection, and calls into a form are marshalled through Invoke. Run
 * keeps one message loop alive across tests for windows opened directly; Main instead runs
 * Program.Main on its own thread in a fresh folder. Window, Until and Click poll every 50 ms, and
 * Click answers the program's message boxes while a handler is blocked on one. Test
 * parallelization is turned off for the assembly, because the settings singleton, the current
 * directory and the kiosk port are shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BSControl.Tests
{
    /// <summary>
    /// Runs the program's windows on a UI thread of their own, reaches their private members, and
    /// answers the message boxes they show.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// The user server's host and port; BIOSTAR_PORT overrides the 8443 default.
        /// </summary>
        public static readonly string BioStar = "localhost:" + (Environment.GetEnvironmentVariable("BIOSTAR_PORT") ?? "8443");
        /// <summary>
        /// Lets Get, Call and Click reach private and static members as well as public ones.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Fills the settings singleton directly, for windows opened with Open, which skips the
        /// settings file.
        /// </summary>
        public static void Settings(string password = "admin123")
        {
            var s = 환경설정변수.getInstance();
            s.매장코드 = "0001";
            s.서버아이피 = BioStar;
            s.서버접속아이디 = "admin";
            s.서버접속비번 = password;
            s.KIOSK서버아이피 = "127.0.0.1";
            s.KIOSK디비명 = "kiosk";
            s.KIOSK디비서버아이피 = "127.0.0.1";
            s.KIOSK디비접속아이디 = "sa";
            s.KIOSK디비접속비번 = "sa";
            s.프로그램종류 = "1";
            s.페이스등록디바이스 = "1";
        }

        /// <summary>
        /// Hidden control created on the shared UI thread; its handle is the target for Invoke in
        /// Run.
        /// </summary>
        private static Control ui;

        /// <summary>Runs start on the one UI thread of the tests, whose message loop goes on between tests.</summary>
        public static void Run(Action start)
        {
            // The thread is made only once; later calls reuse it.
            if (ui == null)
            {
                var ready = new ManualResetEventSlim();
                var thread = new Thread(() =>
                {
                    Application.ThreadException += (s, e) => Console.WriteLine(e.Exception);
                    ui = new Control();
                    // The handle must exist before Invoke can marshal to this thread, so ready is
                    // set only after it.
                    ui.CreateControl();
                    ready.Set();
                    // Application.Run is restarted after it returns or throws, so later tests
                    // still find a running message loop.
                    while (true)
                    {
                        try
                        {
                            Application.Run();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }
                });
                // WinForms controls need a single-threaded apartment; as a background thread it
                // does not keep the test process alive.
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                ready.Wait();
            }
            // Invoke blocks until start has run on the UI thread.
            ui.Invoke(start);
        }

        /// <summary>
        /// Forms open before the latest Main call, so Window and the cancel test can ignore windows
        /// left by earlier tests.
        /// </summary>
        public static Form[] before;

        /// <summary>A saved settings file as 환경설정 writes it: logins DES-encrypted (DB login sa / pw).</summary>
        public static string SettingsFile(string kind, string shop, string devices)
        {
            var des = new DES(Constants.DES_KEY);
            // One "key = value" line per setting, joined with "\n".
            return string.Join("\n",
                "매장코드 = " + shop,
                "서버아이피 = " + BioStar,
                "서버접속아이디 = " + des.result(DES.DesType.Encrypt, "admin"),
                "서버접속비번 = " + des.result(DES.DesType.Encrypt, "admin123"),
                "KIOSK서버아이피 = 127.0.0.1",
                "KIOSK디비명 = kiosk",
                "KIOSK디비서버아이피 = 127.0.0.1",
                "KIOSK디비접속아이디 = " + des.result(DES.DesType.Encrypt, "sa"),
                "KIOSK디비접속비번 = " + des.result(DES.DesType.Encrypt, "pw"),
                "프로그램종류 = " + kind,
                "페이스등록디바이스 = 1",
                "디바이스리스트 = " + devices);
        }

        /// <summary>Runs Program.Main on a thread of its own, in a new folder holding the settings file given (or none).</summary>
        public static Thread Main(string cfg)
        {
            // The snapshot has to come before Main starts, or its first window could be counted as
            // old.
            before = Application.OpenForms.Cast<Form>().ToArray();
            var dir = Path.Combine(Path.GetTempPath(), "bsc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The current directory changes before the file is written, so each run starts from a
            // new folder.
            Directory.SetCurrentDirectory(dir);
            if (cfg != null)
            {
                File.WriteAllText(Constants.cfgPath, cfg);
            }
            // Program.Main is non-public, so it is found by reflection; the returned thread lets
            // tests Join until Main returns.
            var main = typeof(Form1).Assembly.GetType("BSControl.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            var thread = new Thread(() => main.Invoke(null, null));
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        public static T Window<T>() where T : Form
        {
            T form = null;
            // Waits up to 20 seconds for a new form of type T whose handle exists, so Invoke on it
            // works.
            Ui.Until(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.IsHandleCreated && !before.Contains(f))) != null, 20);
            return form;
        }

        /// <summary>Opens the main window as Program.Main does and waits until it is loaded.</summary>
        public static Form1 Open()
        {
            Form1 form = null;
            Run(() => { form = new Form1(); form.Show(); });
            // Rows in 이벤트리스트 are taken as the sign that loading has finished.
            Until(() => form != null && form.IsHandleCreated && Get<DataGridView>(form, "이벤트리스트").Rows.Count > 0);
            return form;
        }

        public static Form1 Connect()
        {
            var form = Open();
            // button1 becomes enabled once the window is connected; up to 20 seconds are allowed.
            Until(() => Get<Button>(form, "button1").Enabled, 20);
            // WebSocket() closes and connects once more after about 1.3 seconds
            Thread.Sleep(2000);
            return form;
        }

        public static void Close(Form form)
        {
            form.Invoke(new Action(form.Close));
            // the kiosk reconnect timer outlives the window; the program ends with it, a test goes on
            Get<System.Timers.Timer>(form, "timer1").Stop();
        }

        public static T Get<T>(object target, string name)
        {
            // Fields only; an unknown name makes GetField return null and the GetValue call throw.
            return (T)target.GetType().GetField(name, Any).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            var method = target.GetType().GetMethod(name, Any);
            // Runs on the control's UI thread, so target must be a Control; the handler's return
            // value is passed back.
            return ((Control)target).Invoke(new Func<object>(() => method.Invoke(target, args)));
        }

        /// <summary>Calls a handler on the UI thread and returns the texts of the message boxes it shows, closing each.</summary>
        public static List<string> Click(Form form, string handler, object args = null)
        {
            var method = form.GetType().GetMethod(handler, Any);
            var texts = new List<string>();
            // BeginInvoke leaves this thread free to close message boxes; with Invoke a modal box
            // would block both threads. The form is passed as sender, and EventArgs.Empty when no
            // args are given.
            var done = form.BeginInvoke(new Action(() => method.Invoke(form, new[] { form, args ?? EventArgs.Empty })));
            while (!done.IsCompleted)
            {
                // Boxes are closed one at a time in the order they are found, and their texts are
                // kept in that order.
                var box = Boxes().FirstOrDefault();
                if (box != null)
                {
                    texts.Add(Get<string>(box, "msgbox_text"));
                    box.Invoke(new Action(box.Close));
                }
                Thread.Sleep(50);
            }
            // Rethrows any exception the handler raised, wrapped by the reflection call.
            form.EndInvoke(done);
            return texts;
        }

        public static IEnumerable<Form> Boxes()
        {
            // Matches the program's message box by type name; ToList takes a snapshot because
            // OpenForms changes as boxes close.
            return Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList();
        }

        public static List<string> Rows(Form form, string grid, int column = 0)
        {
            var view = Get<DataGridView>(form, grid);
            // Cell values are read on the UI thread, and a null value becomes an empty string.
            return (List<string>)form.Invoke(new Func<List<string>>(() => view.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToList()));
        }

        public static void Until(Func<bool> condition, int seconds = 10)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                // Fails once the deadline passes with the condition still false, and reports the
                // caller's stack.
                Assert.True(DateTime.Now < end, "timed out: " + new System.Diagnostics.StackTrace());
                Thread.Sleep(50);
            }
        }
    }
}
