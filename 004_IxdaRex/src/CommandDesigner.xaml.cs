using System.Windows.Controls;
using System.Windows.Media;
using CoreLib;

namespace IxdaRex
{
    /// <summary>
    /// Interaction logic for CommandDesigner.xaml
    /// </summary>
    public partial class CommandDesigner : UserControl
    {
        /// <summary>
        /// Static, so every instance shares these brush objects; they are set once when the type is
        /// first used.
        /// </summary>
        public static Brush BackColorGood { get; private set; } = (Brush)CoreLib.MenuItemToken.colorInstance;
        public static Brush BackColorWarn { get; private set; } = (Brush)CoreLib.MenuItemToken.rootNode;
        public static Brush BackColorCrit { get; private set; } = (Brush)CoreLib.MenuItemToken.queryHandle;

        public CommandDesigner()
        {
            InitializeComponent();
        }
    }
}
