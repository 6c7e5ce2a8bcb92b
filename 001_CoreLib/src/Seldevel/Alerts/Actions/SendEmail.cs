using System;
using CoreLib;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    /// <summary>
    /// Alert action that e-mails the alert. Subject and bodies are templates; each firing renders
    /// them into a copy of this action that waits in the EmailDispatcher queue until it is sent.
    /// </summary>
    public class SendEmail : AlertAction
    {
        public delegate void ExportPlatformInfoDelegate(out string hardCodedID, out DialogEditor secretKind, out string passphrase, out string resourceName);

        private static readonly Lazy<EmailDispatcher> dispatcher = new Lazy<EmailDispatcher>(() => new EmailDispatcher());

        public override string TypeID => nameof(SendEmail);
        public override string TypeName => "Send Email";

        [Setting("", ProductOS.NotSpecified, true)]
        public string SendEmailTo { get; set; }

        [Setting("Alert on {{Host.PreferredName}}", ProductOS.NotSpecified, true)]
        public string EmailSubjectTemplate { get; set; }

        [Setting("{{HistoryData}}", ProductOS.NotSpecified, true)]
        public string EmailBodyTemplate { get; set; }

        [Setting("{{HistoryData}}", ProductOS.NotSpecified, true)]
        public string EmailTextBodyTemplate { get; set; }

        /// <summary>
        /// Makes the canvas that e-mail images are drawn on.
        /// </summary>
        [MetaUI.MetaSettingIgnore]
        public Func<NGraphics.Size, NGraphics.IImageCanvas> CreatePlatformCanvas { get; set; }

        /// <summary>
        /// Gives the platform data a PP2 export is written with.
        /// </summary>
        [MetaUI.MetaSettingIgnore]
        public ExportPlatformInfoDelegate PP2ExportPlatformInfo { get; set; }

        [MetaUI.MetaSettingIgnore]
        public string Subject { get; private set; }

        [MetaUI.MetaSettingIgnore]
        public string HtmlBody { get; private set; }

        [MetaUI.MetaSettingIgnore]
        public string TextBody { get; private set; }

        protected override void PerformStart()
        {
        }

        protected override void PerformStop()
        {
        }

        public override void PerformAction(DatabaseTree state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            dispatcher.Value.Enqueue(Render());
        }

        public override string PerformTestAlert()
        {
            var email = Render();
            SmtpUtil.SendEmail(AlertSystem.EmailSettings, email.SendEmailTo, email.Subject, email.TextBody, email.HtmlBody).Wait();
            LastPerformResultDescription = "Sent to " + SendEmailTo;
            return LastPerformResultDescription;
        }

        /// <summary>
        /// Sends this rendered e-mail; the dispatcher calls it until it succeeds.
        /// </summary>
        internal System.Threading.Tasks.Task Send()
        {
            return SmtpUtil.SendEmail(AlertSystem.EmailSettings, SendEmailTo, Subject, TextBody, HtmlBody);
        }

        private SendEmail Render()
        {
            var email = (SendEmail)MemberwiseClone();
            var dataSource = EmailAlertTemplateDataSource.Create(CreateDefaultTemplateDataSource(), Alert.Condition.GetConfig());
            email.Subject = RenderTemplate(EmailSubjectTemplate, dataSource, null, true);
            email.HtmlBody = RenderTemplate(EmailBodyTemplate, dataSource);
            dataSource.IsHtml = false;
            email.TextBody = RenderTemplate(EmailTextBodyTemplate, dataSource);
            return email;
        }

        /// <summary>
        /// Two e-mails are equal when they go to the same recipients with the same text.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is SendEmail other && other.SendEmailTo == SendEmailTo && other.Subject == Subject
                && other.HtmlBody == HtmlBody && other.TextBody == TextBody;
        }

        public override int GetHashCode()
        {
            return (SendEmailTo + Subject + TextBody).GetHashCode();
        }
    }
}
