// Stand-in for the Actipro editor and data-grid controls (not served by any registry): plain WPF
// controls under the names the program casts to.
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Editors
{
    /// <summary>
    /// An edit box made of parts: a plain text box.
    /// </summary>
    public class PartEditBox : TextBox
    {
    }
}

namespace ActiproSoftware.Windows.Controls.DataGrid
{
    public class ThemedDataGrid : System.Windows.Controls.DataGrid
    {
    }
}
