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
    }
}
