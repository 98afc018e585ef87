using System.Windows.Forms;

namespace BSControl
{
    public partial class Form1 : Form
    {
    }
}
