/*
 * Builds a WPF user control whose three static brushes come from CoreLib values when the type is
 * first used, and every instance shares them.
 */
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
        /// The setters are private, so each brush can be replaced only from inside this class.
        /// </summary>
        public static Brush BackColorGood { get; private set; } = CoreLib.MenuItemToken.colorInstance.PublishGroup();
        public static Brush BackColorWarn { get; private set; } = CoreLib.MenuItemToken.rootNode.PublishGroup();
        public static Brush BackColorCrit { get; private set; } = CoreLib.MenuItemToken.queryHandle.PublishGroup();

        public CommandDesigner()
        {
            InitializeComponent();
        }
    }
}
