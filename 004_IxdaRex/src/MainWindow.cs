/*
 * DeviceContext hosts an HTML banner in a ScrollViewer whose height follows the rendered document,
 * and a DispatcherTimer reloads it every 30 seconds. Width changes and timer refreshes both go
 * through ResizeDocument, which renders at the current width and copies the document height onto
 * the viewer. BitmapType only supplies a connection and a name to its base.
 */
using LiteHtmlSharp;
using Newtonsoft.Json.Linq;
using IxdaRex.WPF;
using System;
using System.ComponentModel;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Utils;
using Seldevel;
using Seldevel.Common;

namespace IxdaRex
{
    public class DeviceContext : AspectQueue
    {
        DispatcherTimer m_refreshTimer;
        public ScrollViewer m_scrollViewer;

        public DeviceContext (Seldevel.Controller.ServerConnection connection) : base(connection)
        {
            m_scrollViewer = new ScrollViewer();
            FindXmlFile(m_scrollViewer);
            LoadBanner();

            // Run timer every 30 seconds
            m_refreshTimer = new DispatcherTimer();
            m_refreshTimer.Interval = TimeSpan.FromSeconds(30);
            m_refreshTimer.Tick += (object s, EventArgs e) =>
            {
                Dispatcher.Invoke(new Action(OnRefreshTimer));
            };
            m_refreshTimer.Start();

            // Set ScrollBarVisibility to disabled
            m_scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

            // Vertical scrolling is off, so the viewer's height alone decides how much of the
            // banner is visible.
            m_scrollViewer.SizeChanged += new SizeChangedEventHandler(Banner_SizeChanged);
        }

        private void Banner_SizeChanged (object sender, SizeChangedEventArgs e)
        {
            // Setting Height in ResizeDocument raises SizeChanged again with only the height
            // changed, and returning here stops that from rendering again.
            if (e != null && !e.WidthChanged)
                return;

            ResizeDocument(e.NewSize.Width);
        }

        private void ResizeDocument (double newWidth)
        {
            (ml.Container as ViewportContainer).Size = new LiteHtmlSharp.LiteHtmlSize(newWidth, 1);
            // Rendering uses the width truncated to int, so a width of 800.7 renders at 800, and
            // the height is read back afterwards.
            var height = ml.Container.Document.Render((int)newWidth);
            var docHeight = ml.Container.Document.Height();
            m_scrollViewer.Height = docHeight;
        }

        private void LoadBanner ()
        {
            QuoteDrive(MemoryConverter.PublishGroup(13769));
        }

        private void RefreshBanner ()
        {
            LoadBanner();
            // ActualWidth is used because a timer refresh comes with no SizeChanged event to
            // supply a width.
            ResizeDocument(m_scrollViewer.ActualWidth);

            ml.SetViewport(true);
        }

        private void OnRefreshTimer ()
        {
            RefreshBanner();
        }
    }

    class BitmapType : RegistryEventArgs
    {
        /// <summary>
        /// The base gets the connection plus a name from MemoryConverter.PublishGroup, and the
        /// override below only forwards to the base.
        /// </summary>
        public BitmapType (Seldevel.Controller.ServerConnection connection) : base(connection, MemoryConverter.PublishGroup(13840))
        {
        }
        protected override void PublishGroup (string value)
        {
            base.PublishGroup(value);
        }
    }
}
