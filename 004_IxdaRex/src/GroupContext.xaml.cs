/*
 * A message log window owned by the main window. AppendMessage adds lines to MessagesTextBox and
 * the OK button closes the window. WindowClosing subscribers are notified when the window is
 * closing.
 */
using System;
using System.Windows;
using System.ComponentModel;

namespace IxdaRex
{
    /// <summary>
    /// Interaction logic for GroupContext.xaml
    /// </summary>
    public partial class GroupContext : Window
    {
        private Action windowClosing;

        public GroupContext()
        {
            this.Owner = IxdaRex.WPF.MainWindow.Instance;
            InitializeComponent();
        }

        public event Action WindowClosing
        {
            // Lock-free add: repeats Delegate.Combine until CompareExchange stores the result
            // without another thread having changed the field in between.
            add
            {
                Action action = windowClosing;
                Action action2;
                do
                {
                    action2 = action;
                    Action value2 = (Action)Delegate.Combine(action2, value);
                    action = System.Threading.Interlocked.CompareExchange(ref windowClosing, value2, action2);
                } while (action != action2);
            }
            // Same retry loop as add, using Delegate.Remove.
            remove
            {
                Action action = windowClosing;
                Action action2;
                do
                {
                    action2 = action;
                    Action value2 = (Action)Delegate.Remove(action2, value);
                    action = System.Threading.Interlocked.CompareExchange(ref windowClosing, value2, action2);
                } while (action != action2);
            }
        }

        public void AppendMessage(string message)
        {
            // Each message is flattened to one line; a line break goes only between messages, so
            // the first message has no leading break.
            message = message.Replace(Environment.NewLine, "");
            MessagesTextBox.AppendText(String.IsNullOrEmpty(MessagesTextBox.Text) ? message : "\r\n" + message);
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The null-conditional call reads the field once, so nothing runs and nothing throws
            // when there are no subscribers.
            windowClosing?.Invoke();
        }
    }
}
