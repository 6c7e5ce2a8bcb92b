using System;
using GalaSoft.MvvmLight.Messaging;
using IxdaRex.WPF.SessionManagement;

namespace IxdaRex
{
    /// <summary>
    /// The messenger between the program's windows.
    /// </summary>
    public static class PageSettings
    {
        /// <summary>
        /// Sends the message to every recipient registered for its type.
        /// </summary>
        public static void PublishGroup<T>(T message)
        {
            Messenger.Default.Send(message);
        }

        /// <summary>
        /// Registers the recipient's action for the messages of one type.
        /// </summary>
        public static void QuoteDrive<T>(object recipient, Action<T> action)
        {
            Messenger.Default.Register(recipient, action);
        }

        /// <summary>
        /// Asks the main window to open the sessions of the model.
        /// </summary>
        public static void OpenPingPath(SessionPathModel model)
        {
            PublishGroup(model);
        }
    }
}
