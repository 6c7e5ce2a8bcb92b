/*
 * Shows a modal window prefilled with the given text, selected and focused so typing replaces it;
 * the button accepts with DialogResult true and closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace IxdaRex
{
    public partial class ActivatorFactory : Window
    {
        public ActivatorFactory(string text)
        {
            InitializeComponent();
            this.colorInstance.Text = text;
            this.colorInstance.SelectAll();
            this.colorInstance.Focus();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
