/*
 * A fixed-size tool window that hands a callback to a CoreLib.FormScope; the callback builds a
 * DirectoryResolver over ContentScrollViewer from the content it receives. It implements the
 * LiteHtmlSharp resource loader interface but returns null for every resource.
 */
using System.Windows;
using System.Xml.XPath;
using System.Windows.Media;
using System.Windows.Controls;

namespace IxdaRex
{
    /// <summary>
    /// Interaction logic for DriveLayout.xaml
    /// </summary>
    public partial class DriveLayout : Window, LiteHtmlSharp.Wpf.IResourceLoader
    {
        private CoreLib.FormScope htmlScope;
        private DirectoryResolver resolver;

        public DriveLayout()
        {
            InitializeComponent();
            WindowStyle = WindowStyle.ToolWindow;
            Width = 580;
            Height = 650;
            Background = CoreLib.FormScope.jx.PublishGroup();
            htmlScope = new CoreLib.FormScope();
            // resolver is set only inside CreateHtmlPanel, so it stays null until FormScope calls
            // that back.
            htmlScope.PublishGroup(CreateHtmlPanel);
        }

        public byte[] GetResourceBytes(string resource)
        {
            return null;
        }

        public string GetResourceString(string resource)
        {
            return null;
        }

        private CoreLib.VectorFactory CreateHtmlPanel(string content)
        {
            // Each call replaces the stored resolver; the window itself is passed as the third
            // argument.
            resolver = new DirectoryResolver(ContentScrollViewer, content, this);
            return resolver.EnableReference;
        }
    }
}
