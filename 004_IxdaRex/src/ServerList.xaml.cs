using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LiteHtmlSharp.Wpf;
using IxdaRex.WPF;
using IxdaRex.WPF.TemplateEditor;

namespace IxdaRex
{
    public partial class EmailTemplateDialog : Window, IClosable
    {
        private readonly LiteHtmlPanel htmlPanel;

        private static readonly string MasterCss =
            ScreenResources.Resources.GetString("EmailTemplateCss", true);

        private readonly IEmailTemplateViewModel viewModel;

        /// <summary>
        /// Owner is set before InitializeComponent so the dialog opens over the main window.
        /// </summary>
        public EmailTemplateDialog(IEmailTemplateViewModel viewModel)
        {
            Owner = MainWindow.Instance;
            this.viewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
            viewModel.PropertyChanged += ViewModelOnPropertyChanged;
            htmlPanel = new LiteHtmlPanel(PreviewScrollViewer, MasterCss, new ComponentFactory(), true);
            ProjectQueue.PublishGroup(Dispatcher, RenderPreview, DispatcherPriority.Render);
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;
            // Only a change to HtmlTemplatePreview redraws the preview. Other property changes are
            // ignored.
            if (propertyName == "HtmlTemplatePreview") RenderPreview();
        }

        private void RenderPreview()
        {
            htmlPanel.Container.Render(this.viewModel.HtmlTemplatePreview);
        }

        private void EmailTemplateWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Activate();
            Keyboard.Focus(TemplateSyntaxEditor);
            // Width is sized to content only after load, so the window keeps its fitted width once
            // the editor and list have been measured.
            SizeToContent = SizeToContent.Width;
        }

        private void TemplateVariable_OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = sender as ListBoxItem;
            // When the sender is not a ListBoxItem (for example the item's TextBlock) or its
            // content is not a string pair, the default pair has a null Value, so nothing is
            // injected.
            var variable = (item?.Content as KeyValuePair<string, string>?) ??
                    new KeyValuePair<string, string>();
            if (variable.Value != null) viewModel.InjectTemplateVariableCommand.Execute(variable.Value);
        }

        public void Close(bool dialogResult)
        {
            DialogResult = dialogResult;
            Close();
        }
    }

    public class ComponentFactory : IResourceLoader
    {
        /// <summary>
        /// Every request gets the same checkbox image as BMP bytes, whatever resource name is asked
        /// for.
        /// </summary>
        public byte[] GetResourceBytes(string resource)
        {
            using (var stream = EmbeddedHelper.GetStreamFromResource("ComponentCheckbox.png", true))
            {
                var bitmap = new Bitmap(stream);
                using (var ms = new MemoryStream())
                {
                    bitmap.Save(ms, ImageFormat.Bmp);
                    // MemoryStream.ToArray still works after Close, so the bytes are returned
                    // intact.
                    ms.Close();
                    return ms.ToArray();
                }
            }
        }

        public string GetResourceString(string resource)
        {
            throw new NotImplementedException();
        }
    }
}
