// Stand-in for DevExpress, which no registry here serves: only the types the shell uses, each on
// the plain Windows Forms class it stands for.
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class SimpleButton : Button { }

    public class TextEdit : TextBox { }

    public static class XtraMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView { }
}

namespace DevExpress.XtraVerticalGrid
{
    public class VGridControl : DataGridView { }
}

namespace DevExpress.XtraBars
{
    public class BarManager : Component { }
}

namespace DevExpress.XtraTabbedMdi
{
    public class XtraTabbedMdiManager : Component { }
}
