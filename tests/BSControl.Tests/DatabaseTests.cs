/*
 * Runs SQL against the kiosk database tables. The form's first load seeds exactly one placeholder
 * row into an empty 바이오인증. The free-ID query returns the lowest unused ID, and executeQuery
 * returns false for a statement the server refuses.
 */
using Xunit;

namespace BSControl.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void FormLoadSeedsThePlaceholderRowIntoAnEmptyTable()
        {
            var db = Server.Table();
            Ui.Settings();
            var form = Ui.Connect();
            var rows = db.getData("SELECT 아이디, 회원휴대폰번호, 인증구분 FROM 바이오인증");
            Assert.Equal(1, rows.Rows.Count);
            Assert.Equal("1", rows.Rows[0][0].ToString());
            Assert.Equal("010-0000-0000", rows.Rows[0][1]);
            Assert.Equal(1, db.getCount("바이오인증", "인증구분 = '1'"));
            Ui.Close(form);
        }

        [Fact]
        public void FreeIdQueryGivesTheLowestGap()
        {
            var db = Server.Table((1, "010-1", "1"), (2, "010-2", "1"), (4, "010-4", "2"));
            // With IDs 1, 2 and 4, each id+1 gives 2, 3 and 5. 2 is taken, so the minimum free
            // value is 3. On an empty table min() is NULL, and ISNULL turns it into 1.
            var free = db.getData("SELECT ISNULL(min(아이디+1), 1) AS 아이디 FROM 바이오인증 WHERE(아이디 + 1) NOT IN(SELECT 아이디 FROM 바이오인증)");
            Assert.Equal("3", free.Rows[0][0].ToString());
        }

        [Fact]
        public void RefusedStatementMakesExecuteQueryFalse()
        {
            var db = Server.Db();
            Assert.False(db.executeQuery("INSERT INTO 없는테이블(아이디) VALUES(1)", true));
            // A DELETE that matches no row still returns true.
            Assert.True(db.executeQuery("DELETE FROM 바이오인증 WHERE 아이디 = -1", true));
        }
    }
}
