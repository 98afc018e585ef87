/*
 * Drives the main window's member screen: each test resets the server users and the 바이오인증 table,
 * fills the settings singleton, opens a connected window and then calls its private click and key
 * handlers through Ui. Results are read back from the user server and the database, and
 * message-box texts are compared as Ui.Click collects them. Together the tests cover registering
 * by fingerprint or face, listing and searching, selecting a member, extending the expiry,
 * re-enrolling, deleting, and the phone box's input filter.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BSControl.Tests
{
    public class MemberTests
    {
        /// <summary>
        /// Resets data, opens the window and sets comboBox1 to the registration kind: index 0
        /// registers by fingerprint, 1 by face, as the tests below show.
        /// </summary>
        private static Form1 Form(int kind, params (int id, string phone, string kind)[] rows)
        {
            Server.Table(rows);
            Ui.Settings();
            var form = Ui.Connect();
            form.Invoke(new Action(() => Ui.Get<ComboBox>(form, "comboBox1").SelectedIndex = kind));
            return form;
        }

        private static void Type(Form form, string box, string text)
        {
            // Text is set through Invoke because the window's controls belong to the shared UI
            // thread.
            form.Invoke(new Action(() => Ui.Get<TextBox>(form, box).Text = text));
        }

        /// <summary>
        /// Reloads the list with button1, waits until the id appears in column 0, then marks that
        /// row selected; the handlers below read the member from this selection.
        /// </summary>
        private static void Select(Form1 form, string id)
        {
            Ui.Click(form, "button1_Click");
            Ui.Until(() => Ui.Rows(form, "유저리스트").Contains(id));
            var grid = Ui.Get<DataGridView>(form, "유저리스트");
            int row = Ui.Rows(form, "유저리스트").IndexOf(id);
            form.Invoke(new Action(() => grid.Rows[row].Selected = true));
        }

        [Fact]
        public void RegisterByFingerprintTakesTheLowestFreeId()
        {
            // Ids 1, 2 and 4 are used, so the new member must get 3, the lowest gap.
            var form = Form(0, (1, "010-0000-0000", "1"), (2, "010-2", "1"), (4, "010-4", "1"));
            Type(form, "이름박스", "홍길동");
            Type(form, "휴대폰번호박스", "010-1234-5678");
            Assert.Empty(Ui.Click(form, "button4_Click_1"));

            var user = Server.User("3");
            Assert.Equal("홍길동", (string)user["name"]);
            // No date was picked, so this expiry comes from the window's default picker value.
            Assert.Equal("2030-12-31T23:59:59.00Z", (string)user["expiry_datetime"]);
            // The stored template decodes from Base64 to 384 bytes.
            Assert.Equal(384, Convert.FromBase64String((string)user["fingerprint_templates"][0]["template0"]).Length);
            Assert.Equal("010-1234-5678", Server.Db().getData("SELECT 회원휴대폰번호 FROM 바이오인증 WHERE 아이디 = 3 AND 인증구분 = '1'").Rows[0][0]);
            Ui.Close(form);
        }

        [Fact]
        public void RegisterNeedsNameAndPhoneAndUndoesTheUserWhenTheScanFails()
        {
            var form = Form(0, (1, "010-0000-0000", "1"));
            Type(form, "이름박스", "홍길동");
            // With the phone box empty the handler stops at the input check and creates nothing.
            Assert.Equal(new[] { "이름과 휴대폰번호를 입력해 주세요." }, Ui.Click(form, "button4_Click_1"));

            Type(form, "휴대폰번호박스", "010-5555-6666");
            // Nulling the private _scanner field makes the fingerprint scan fail after the server
            // user has been created.
            typeof(Form1).GetField("_scanner", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(form, null);
            Assert.Equal(new[] { "지문 등록 실패" }, Ui.Click(form, "button4_Click_1"));
            // The failed scan must remove user 2 again and leave the table with only its seeded
            // row; getCount with an empty condition counts every row.
            Assert.Null(Server.User("2"));
            Assert.Equal(1, Server.Db().getCount("바이오인증", ""));
            Ui.Close(form);
        }

        [Fact]
        public void RegisterByFaceOnTheConfiguredDevice()
        {
            var form = Form(1, (1, "010-0000-0000", "1"));
            Type(form, "이름박스", "김영희");
            Type(form, "휴대폰번호박스", "010-7777-8888");
            // Only the date is set; the registered expiry takes 23:59:59 on that day.
            form.Invoke(new Action(() => Ui.Get<DateTimePicker>(form, "만료일피커").Value = new DateTime(2029, 5, 6)));
            Assert.Empty(Ui.Click(form, "button4_Click_1"));

            var user = Server.User("2");
            Assert.Equal("2029-05-06T23:59:59.00Z", (string)user["expiry_datetime"]);
            Assert.Equal("1", (string)user["credentials"]["visualFaces"][0]["flag"]);
            Assert.Equal(1, Server.Db().getCount("바이오인증", "아이디 = 2 AND 인증구분 = '2'"));

            // With an unknown face device registration fails and id 3 must not be left on the
            // server.
            환경설정변수.getInstance().페이스등록디바이스 = "99";
            Type(form, "휴대폰번호박스", "010-9999-0000");
            Assert.Equal(new[] { "페이스 등록 실패" }, Ui.Click(form, "button4_Click_1"));
            Assert.Null(Server.User("3"));
            Ui.Close(form);
        }

        [Fact]
        public void ListAndSearchUsersWithPhonesFromTheTable()
        {
            var form = Form(0, (1, "010-0000-0000", "1"), (501, "010-1111-2222", "1"));
            // User 501 has a server phone and a different table phone; 502 has only a server
            // phone.
            Server.AddUser("501", "박민수", "server-phone");
            Server.AddUser("502", "이서버", "010-3333-4444");
            Ui.Click(form, "button1_Click");
            Ui.Until(() => Ui.Rows(form, "유저리스트").Contains("502"));
            var rows = Ui.Rows(form, "유저리스트");
            // Column 2 shows the table phone where a 바이오인증 row exists (501) and the server phone
            // otherwise (502).
            Assert.Equal("010-1111-2222", Ui.Rows(form, "유저리스트", 2)[rows.IndexOf("501")]);
            Assert.Equal("010-3333-4444", Ui.Rows(form, "유저리스트", 2)[rows.IndexOf("502")]);

            Type(form, "검색박스", "");
            // An empty search is refused with a message box.
            Assert.Equal(new[] { "검색어를 입력해 주세요." }, Ui.Click(form, "검색버튼_Click"));
            Type(form, "검색박스", "1111");
            // "1111" matches 501 only through its table phone, since its server phone holds no
            // digits.
            Ui.Click(form, "검색버튼_Click");
            Ui.Until(() => Ui.Rows(form, "유저리스트").SequenceEqual(new[] { "501" }));
            // This search matches 502 by name.
            Type(form, "검색박스", "이서");
            Ui.Click(form, "검색버튼_Click");
            Ui.Until(() => Ui.Rows(form, "유저리스트").SequenceEqual(new[] { "502" }));
            Ui.Close(form);
        }

        [Fact]
        public void SelectExtendReenrolAndDeleteAMember()
        {
            var form = Form(0, (1, "010-0000-0000", "1"), (601, "010-6060-6060", "1"));
            Server.AddUser("601", "최회원", "");
            Server.AddUser("602", "없는행", "");
            // button5 with no member chosen only shows a message.
            Assert.Equal(new[] { "선택된 회원이 없습니다." }, Ui.Click(form, "button5_Click"));

            Select(form, "602");
            // 602 has no 바이오인증 row, so double-clicking reports that and leaves the selected-member
            // box empty. The event args are (0, 0) whatever row Select chose.
            Assert.Equal(new[] { "바이오인증 테이블에 등록된 사용자가 없습니다." }, Ui.Click(form, "유저리스트_CellDoubleClick", new DataGridViewCellEventArgs(0, 0)));
            Assert.Equal("", Ui.Get<TextBox>(form, "선택된회원박스").Text);

            Select(form, "601");
            Ui.Click(form, "유저리스트_CellDoubleClick", new DataGridViewCellEventArgs(0, 0));
            Assert.Equal("010-6060-6060", Ui.Get<TextBox>(form, "선택된회원박스").Text);
            Assert.Equal("최회원", Ui.Get<TextBox>(form, "선택된회원이름박스").Text);
            // Both pickers are set in one Invoke; the extension takes the date from 수정만료일피커 and
            // the time from 수정만료시피커, giving 2031-01-02T12:30:00.
            form.Invoke(new Action(() =>
            {
                Ui.Get<DateTimePicker>(form, "수정만료일피커").Value = new DateTime(2031, 1, 2);
                Ui.Get<DateTimePicker>(form, "수정만료시피커").Value = new DateTime(2031, 1, 2, 12, 30, 0);
            }));
            Assert.Empty(Ui.Click(form, "button6_Click_1"));
            Assert.Equal("2031-01-02T12:30:00.00Z", (string)Server.User("601")["expiry_datetime"]);

            // The member is selected and double-clicked again before each action.
            Select(form, "601");
            Ui.Click(form, "유저리스트_CellDoubleClick", new DataGridViewCellEventArgs(0, 0));
            // Re-enrolling writes fingerprint templates onto the existing user 601.
            Assert.Empty(Ui.Click(form, "button7_Click"));
            Assert.NotNull(Server.User("601")["fingerprint_templates"]);

            Select(form, "601");
            Ui.Click(form, "유저리스트_CellDoubleClick", new DataGridViewCellEventArgs(0, 0));
            // Deletion removes the server user and every 바이오인증 row with id 601.
            Assert.Empty(Ui.Click(form, "button5_Click"));
            Assert.Null(Server.User("601"));
            Assert.Equal(0, Server.Db().getCount("바이오인증", "아이디 = 601"));
            Ui.Close(form);
        }

        [Fact]
        public void PhoneBoxTakesDigitsAndPutsHyphensInAsTyped()
        {
            Server.Table();
            Ui.Settings();
            var form = Ui.Connect();
            var box = Ui.Get<TextBox>(form, "휴대폰번호박스");
            // Feeds keys as typing would: the KeyPress handler runs first, and a key it marks
            // Handled is never appended. The final text shows the letter did not get in and
            // hyphens come out in the right places.
            foreach (char c in "010a1234-5678")
            {
                var press = new KeyPressEventArgs(c);
                Ui.Call(form, "휴대폰번호박스_KeyPress", box, press);
                if (!press.Handled)
                {
                    form.Invoke(new Action(() => box.AppendText(c.ToString())));
                    // KeyUp is where the box's text is reformatted with hyphens.
                    Ui.Call(form, "휴대폰번호박스_KeyUp", box, new KeyEventArgs(Keys.None));
                }
                if (box.Text == "010-1234")
                {
                    // Once the box shows "010-1234", autoHyphen must give the same result for the
                    // seven digits typed so far.
                    Assert.Equal("010-1234", form.autoHyphen("0101234"));
                }
            }
            Assert.Equal("010-1234-5678", box.Text);
            // A number starting 02 is split 2-3-4.
            Assert.Equal("02-123-4567", form.autoHyphen("021234567"));
            Ui.Close(form);
        }
    }
}
