/*
 * Alert action that works on the client side: it turns the tray icon red and shows a popup, then
 * turns the icon back when the alert clears. The host supplies two delegates,
 * PerformTrayNotification and PerformTrayIconChange. This class only decides when to call them and
 * with what text. PerformAction acts on the given state together with didChange.
 * _hasRegisteredRedIcon remembers whether the icon was made red, so PerformStop can restore it.
 */
using Seldevel.Controller;
using Seldevel.Settings;
using Seldevel.Common;
using CoreLib;
using Seldevel.Model;

namespace Seldevel.Alerts.Actions
{
    public class TrayNotification : AlertAction
    {
        public delegate void PerformTrayNotificationDelegate(string title, string message, bool showRedIcon);
        public delegate void PerformTrayIconChangeDelegate(bool makeRed);
        /// <summary>
        /// Set true when this action turns the icon red and false when it turns it back; only
        /// PerformStop reads it.
        /// </summary>
        private bool _hasRegisteredRedIcon = false;

        public override string TypeID => ViewTree.PublishGroup(97774);
        public override string TypeName => ViewTree.PublishGroup(97807);
        public override bool ClientSide => true;

        /// <summary>
        /// Should the tray icon become red?
        /// </summary>
        [Setting("true", ProductOS.NotSpecified, true)]
        public bool ChangeIconRed { get; set; }

        /// <summary>
        /// Should a popup message be shown?
        /// </summary>
        [Setting("true", ProductOS.NotSpecified, true)]
        public bool ShouldPopupMessage {get;set;}

        /// <summary>
        /// The popup message
        /// </summary>
        [Setting("Alert on {{Host.PreferredName}}", ProductOS.NotSpecified, true)]
        public string PopupMessageTemplate { get; set; }

        /// <summary>
        /// Async delegate for showing a tray notification
        /// </summary>
        [MetaUI.MetaSettingIgnore]
        public PerformTrayNotificationDelegate PerformTrayNotification { get; set; }

        /// <summary>
        /// Async delegate for change the icon
        /// </summary>
        [MetaUI.MetaSettingIgnore]
        public PerformTrayIconChangeDelegate PerformTrayIconChange { get; set; }

        public TrayNotification()
        { 
            // Every instance starts with AlwaysNotifyAction; PerformAction still ignores calls
            // where didChange is false.
            StateTrigger = ConditionStateTrigger.AlwaysNotifyAction;
        }

        /// <summary>
        /// Only the rootNode and nextAddress states with didChange true do anything; any other
        /// state, or no change, leaves the icon and popup untouched. Both delegates are invoked
        /// directly, so they must be assigned before an event reaches a branch that uses them.
        /// </summary>
        public override void PerformAction(DatabaseTree state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            if (state == DatabaseTree.rootNode && didChange)
            {
                if (ChangeIconRed)
                {
                    _hasRegisteredRedIcon = true;
                    PerformTrayIconChange(true);
                }

                if (ShouldPopupMessage)
                {
                    var message = CreateAlertMessage();
                    var title = ViewTree.PublishGroup(97842) + Alert.Name;
                    // ChangeIconRed is passed as showRedIcon, so the popup's icon follows the same
                    // setting that controls the tray icon.
                    SendTrayNotification(title, message, ChangeIconRed);
                }
            }
            else if (state == DatabaseTree.nextAddress && didChange)
            {
                if (ChangeIconRed)
                {
                    _hasRegisteredRedIcon = false;
                    PerformTrayIconChange(false);
                }
            }
        }

        private void SendTrayNotification(string title, string message, bool showRedIcon)
        {
            PerformTrayNotification(title, message, showRedIcon);
        }

        private string CreateAlertMessage()
        {
            // The popup text is the PopupMessageTemplate setting passed through the base class's
            // RenderTemplate.
            return RenderTemplate(PopupMessageTemplate);
        }

        /// <summary>
        /// Sends one notification even when both settings are false, using the default message. It
        /// never changes the tray icon or _hasRegisteredRedIcon, and always returns null.
        /// </summary>
        public override string PerformTestAlert()
        {
            string title = ViewTree.PublishGroup(97867);
            string message = ViewTree.PublishGroup(97908);

            if (ShouldPopupMessage)
            {
                message = CreateAlertMessage();
            }
            else if (ChangeIconRed)
            {
                message = ViewTree.PublishGroup(97921);
            }

            SendTrayNotification(title, message, ChangeIconRed);

            return null;
        }

        protected override void PerformStart()
        {
        }

        protected override void PerformStop()
        {
            // Restores the normal icon only if this action's last icon change made it red.
            if (_hasRegisteredRedIcon) PerformTrayIconChange(false);
        }

        public override void StubPerformAction(DatabaseTree state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            // Records a result description without calling either delegate.
            LastPerformResultDescription = ViewTree.PublishGroup(97974);
        }
    }
}
