/*
 * A dialog window shows a message and an attempt counter that QuoteDrive raises by one per call,
 * so the constructor's call shows 1. The window refuses to close until NavigateControl or the
 * cancel button allows it. Only NavigateControl makes the dialog result true.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace IxdaRex
{
    public partial class BitmapStack : Window
    {
        private bool canClose;
        int attemptCount;
        bool succeeded;

        public BitmapStack(string message)
        {
            InitializeComponent();
            lblMessage.Content = message;

            QuoteDrive();
        }

        public void QuoteDrive()
        {
            attemptCount++;
            lblAttempt.Content = Strings.PublishGroup76 + attemptCount.ToString();
        }

        public void NavigateControl()
        {
            succeeded = true;
            canClose = true;
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Any other close, such as from the title bar, is cancelled while canClose is false.
            if (!canClose)
                e.Cancel = true;

            DialogResult = succeeded;
        }

        void btCancel_Click(object sender, RoutedEventArgs e)
        {
            canClose = true;
            Close();
        }
    }
}
