/*
 * Checks the form against the server. After a connection, the device grid lists IDs 1 and 2. A
 * refused login adds a failure row, keeps button1 off and button3 on, and a retry with a new
 * password turns button1 on. A user added on the server shows up as a USER_CREATED event, the
 * event list keeps only the last 100 rows, and button2 refills the device names.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BSControl.Tests
{
    public class BioStarTests
    {
        [Fact]
        public void ConnectEnablesButtonsAndListsDevices()
        {
            Ui.Settings();
            var form = Ui.Connect();
            Ui.Until(() => Ui.Rows(form, "디바이스리스트").Count == 2);
            Assert.Equal(new[] { "1", "2" }, Ui.Rows(form, "디바이스리스트"));
            Assert.False(Ui.Get<Button>(form, "button3").Enabled);
            Ui.Close(form);
        }

        [Fact]
        public void RefusedLoginLeavesButtonsOffUntilConnectSucceeds()
        {
            Ui.Settings(password: "wrong");
            var form = Ui.Open();
            Ui.Until(() => Ui.Rows(form, "이벤트리스트").Any(r => r.Contains("로그인 실패")), 20);
            Assert.False(Ui.Get<Button>(form, "button1").Enabled);
            Assert.True(Ui.Get<Button>(form, "button3").Enabled);

            // Only the stored password in the settings singleton changes before the connect
            // handler runs again. button1 becoming enabled is then the sign that the login
            // succeeded.
            환경설정변수.getInstance().서버접속비번 = "admin123";
            Ui.Click(form, "button3_Click");
            Ui.Until(() => Ui.Get<Button>(form, "button1").Enabled, 20);
            System.Threading.Thread.Sleep(2000);
            Ui.Close(form);
        }

        [Fact]
        public void ServerEventsShowAndOnlyTheLast100AreKept()
        {
            Ui.Settings();
            var form = Ui.Connect();
            Server.AddUser("900", "이벤트", "010-9");
            Ui.Until(() => Ui.Rows(form, "이벤트리스트").Any(r => r.Contains("USER_CREATED") && r.Contains("900")));

            // The 120 calls go straight to the form's handler as type "E". With the earlier
            // USER_CREATED row that makes 121 rows; keeping 100 drops that row and events 0 to 19,
            // so the last row is "event 119".
            for (int i = 0; i < 120; i++)
            {
                Ui.Call(form, "DataRecevieEvent", "E", "event " + i);
            }
            var rows = Ui.Rows(form, "이벤트리스트");
            Assert.Equal(100, rows.Count);
            Assert.Equal("event 119", rows.Last());
            Ui.Close(form);
        }

        [Fact]
        public void DeviceListButtonListsDevices()
        {
            Ui.Settings();
            var form = Ui.Connect();
            // The grid is emptied on the form's thread, so any rows checked next can only come
            // from the button2 handler.
            form.Invoke(new System.Action(() => Ui.Get<DataGridView>(form, "디바이스리스트").Rows.Clear()));
            Ui.Click(form, "button2_Click");
            // Column 1 of the grid holds the device names.
            Ui.Until(() => Ui.Rows(form, "디바이스리스트", 1).SequenceEqual(new[] { "입구", "출구" }));
            Ui.Close(form);
        }
    }
}
