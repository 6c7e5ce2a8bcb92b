/*
 * Wraps its XAML content in a user control and turns OnClick's routed event into a plain Click
 * event with the same sender and arguments.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxdaRex
{
    /// <summary>
    /// Interaction logic for LineInvoker.xaml
    /// </summary>
    public partial class LineInvoker : UserControl
    {
        public LineInvoker()
        {
            this.InitializeComponent();
        }

        public event System.EventHandler Click;
        private void OnClick(object sender, RoutedEventArgs e)
        {
            // With no subscribers, nothing is raised.
            this.Click?.Invoke(sender, e);
        }
    }
}
