/*
 * Covers the settings stage of Program.Main. On a first run, with no settings file, the 환경설정
 * dialog opens first: OK must write a file with the logins DES-encrypted and then open the main
 * window, while Cancel must end Main without a file or a main window. With a saved file, its
 * values must be decrypted and split into the settings singleton's lists. Each test runs Main
 * through Ui.Main in its own temporary folder and waits for the thread to end.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BSControl.Tests
{
    public class SettingsTests
    {
        private static void Set(Form form, string box, string text)
        {
            form.Invoke(new Action(() => Ui.Get<TextBox>(form, box).Text = text));
        }

        [Fact]
        public void FirstRunOkWritesEncryptedSettingsAndOpensMainWindow()
        {
            // null means no settings file, so Main opens the dialog instead of the main window.
            var main = Ui.Main(null);
            var dialog = Ui.Window<환경설정>();
            Set(dialog, "서버아이피박스", Ui.BioStar);
            Set(dialog, "서버접속아이디박스", "admin");
            Set(dialog, "서버접속비번박스", "admin123");
            Set(dialog, "DB접속아이디박스", "sa");
            Set(dialog, "DB접속비번박스", "dbpass");
            // Two devices, one per line, each with four comma-separated fields.
            Set(dialog, "디바이스리스트박스", "1, 1, 10.0.0.1, 0" + Environment.NewLine + "2, 2, 10.0.0.2, 1");
            dialog.Invoke(new Action(() => Ui.Get<ComboBox>(dialog, "프로그램종류콤보").SelectedIndex = 1));
            dialog.Invoke(new Action(Ui.Get<Button>(dialog, "확인버튼").PerformClick));

            var form = Ui.Window<Form1>();
            // Keys split on every '=' but values only on the first, so '=' padding in Base64
            // ciphertext stays part of the value.
            var lines = File.ReadAllLines(Constants.cfgPath).ToDictionary(l => l.Split('=')[0].Trim(), l => l.Split(new[] { '=' }, 2)[1].Trim());
            var des = new DES(Constants.DES_KEY);
            Assert.NotEqual("admin123", lines["서버접속비번"]);
            Assert.Equal("admin123", des.result(DES.DesType.Decrypt, lines["서버접속비번"]));
            Assert.Equal("dbpass", des.result(DES.DesType.Decrypt, lines["KIOSK디비접속비번"]));
            // The file joins device lines with '|'; spaces are removed before comparing.
            Assert.Equal("1,1,10.0.0.1,0|2,2,10.0.0.2,1", lines["디바이스리스트"].Replace(" ", ""));
            Assert.Equal("1", lines["프로그램종류"]);

            Ui.Until(() => Ui.Get<Button>(form, "button1").Enabled, 20);
            Thread.Sleep(2000);
            form.Invoke(new Action(form.Close));
            // Closing the main window must let Main return within 10 seconds.
            Assert.True(main.Join(10000));
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void FirstRunCancelEndsWithoutSettings()
        {
            var main = Ui.Main(null);
            var dialog = Ui.Window<환경설정>();
            dialog.Invoke(new Action(Ui.Get<Button>(dialog, "취소버튼").PerformClick));
            Assert.True(main.Join(10000));
            Assert.False(File.Exists(Constants.cfgPath));
            // No Form1 other than those open before Main started may exist.
            Assert.Empty(Application.OpenForms.OfType<Form1>().Except(Ui.before));
        }

        [Fact]
        public void SavedSettingsAreDecryptedAndParsed()
        {
            // Each device entry is split by position into four parallel lists: the first field
            // goes to 디바이스리스트, the second to 게이트리스트, the third to 릴레이리스트 and the fourth to 남녀리스트.
            var main = Ui.Main(Ui.SettingsFile("1", "0002", "1,3,10.0.0.1,0|2,4,10.0.0.2,2"));
            var form = Ui.Window<Form1>();
            var s = 환경설정변수.getInstance();
            Assert.Equal("0002", s.매장코드);
            Assert.Equal("admin123", s.서버접속비번);
            // SettingsFile encrypted this value, so an equal result shows it was decrypted on
            // load.
            Assert.Equal("pw", s.KIOSK디비접속비번);
            Assert.Equal(new[] { "1", "2" }, s.디바이스리스트);
            Assert.Equal(new[] { "3", "4" }, s.게이트리스트);
            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2" }, s.릴레이리스트);
            Assert.Equal(new[] { "0", "2" }, s.남녀리스트);

            Ui.Until(() => Ui.Get<Button>(form, "button1").Enabled, 20);
            Thread.Sleep(2000);
            form.Invoke(new Action(form.Close));
            Assert.True(main.Join(10000));
        }
    }
}
