using System.Windows;
using System.Windows.Controls;
using LiteHtmlSharp.Wpf;
using Seldevel.Controller;

namespace IxdaRex
{
    /// <summary>
    /// A window of the program that shows one HTML page (the licence windows, the free-mode
    /// banner): the page is drawn by a panel inside a scroll viewer, and a link clicked in it
    /// reaches PublishGroup as the button pressed.
    /// </summary>
    public class AspectQueue : Window
    {
        protected ServerConnection mn;

        protected LiteHtmlPanel ml;

        /// <summary>
        /// The element the page is shown in.
        /// </summary>
        public UIElement ii;

        public AspectQueue(ServerConnection connection)
        {
            mn = connection;
        }

        public AspectQueue(ServerConnection connection, string page)
            : this(connection)
        {
            var host = new ScrollViewer();
            Content = host;
            FindXmlFile(host);
            QuoteDrive(page);
        }

        /// <summary>
        /// Shows the page's panel in the scroll viewer.
        /// </summary>
        protected void FindXmlFile(ScrollViewer host)
        {
            ii = host;
            ml = new LiteHtmlPanel(host, new WpfContainer(null, null), false);
            ml.LinkClicked += PublishGroup;
        }

        /// <summary>
        /// Shows the page.
        /// </summary>
        protected virtual void QuoteDrive(string html)
        {
            ml.Container.Render(html);
        }

        /// <summary>
        /// A button of the page was pressed.
        /// </summary>
        protected virtual void PublishGroup(string btn)
        {
        }
    }
}
