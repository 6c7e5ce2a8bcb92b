using System.Dynamic;
using System.Windows.Controls;
using CoreLib;
using LiteHtmlSharp.Wpf;
using IxdaRex.WPF.TemplateEditor;
using ScreenService;

namespace IxdaRex.WPF
{
    /// <summary>
    /// A page of the screen service shown in a panel of the alerts pane: the service renders the
    /// page, the page host draws it, and the page's files come from the service too.
    /// </summary>
    public class AlertScriptedPage : IResourceLoader
    {
        private readonly IScreenService screen;
        private readonly IAlertPanel panel;
        private readonly DirectoryResolver resolver;
        private readonly FormContext request = new FormContext { WorkingStateData = new ExpandoObject(), RequestParams = new ExpandoObject() };

        public AlertScriptedPage(IScreenService screen, ScrollViewer host, IAlertPanel panel, bool isSubPage)
        {
            this.screen = screen;
            this.panel = panel;
            resolver = new DirectoryResolver(host, null, this);
            // The resolver's script engine is made first, as the options dialog does.
            resolver.QuoteDrive();
            // The e-mail action's page asks for its template through this host function.
            resolver.JSEngine.Add("EditEmailTemplate", new System.Action(EditEmailTemplate));
        }

        /// <summary>
        /// What the page is given with each request.
        /// </summary>
        public ExpandoObject RequestParams => request.RequestParams;

        /// <summary>
        /// Shows the named page.
        /// </summary>
        public void ShowPage(string page)
        {
            request.Page = page;
            RefreshPage();
        }

        /// <summary>
        /// Asks the screen service for the page again and shows it.
        /// </summary>
        public void RefreshPage()
        {
            var response = screen.GetPage(request);
            resolver.PublishGroup(response.HTML);
        }

        private void EditEmailTemplate()
        {
            var viewModel = new EmailTemplateViewModel((template, isHtml) => new Seldevel.Alerts.Actions.SendEmail().RenderTemplate(template, null, null, !isHtml), new System.Collections.Generic.Dictionary<string, string>());
            new EmailTemplateDialog(viewModel) { Owner = MainWindow.Instance }.ShowDialog();
            panel.Refresh();
        }

        public byte[] GetResourceBytes(string resource)
        {
            return screen.GetBinaryResource(resource);
        }

        public string GetResourceString(string resource)
        {
            return screen.GetStringResource(resource);
        }
    }
}
