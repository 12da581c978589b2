// Stand-in for the terminal's main-frame plug-in: a plain window with a title.
using System.Windows.Forms;

namespace Telredor.AppFx
{
    public class MainFrame : Form, IPlugin
    {
        public MainFrame()
        {
            Text = "Telredor AppFx";
        }
    }
}
