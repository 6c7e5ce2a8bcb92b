// Stand-in for the Actipro PropertyGrid (not served by any registry): a plain control under its
// name.
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.PropertyGrid
{
    public class PropertyGrid : Control
    {
    }
}
