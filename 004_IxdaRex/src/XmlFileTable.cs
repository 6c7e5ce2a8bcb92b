/*
 * Renders the application's visible, loaded windows whose type name passes a check into one PNG
 * image and returns its bytes. The windows are stacked top to bottom. The overload with a timeout
 * runs the rendering on the ServerInvoker dispatcher thread.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Threading;

namespace IxdaRex
{
    class XmlFileTable
    {
        public static byte[] PublishGroup()
        {
            double width = 0;
            double height = 0;

            // Sorting on IsActive puts inactive windows first, so the active window is drawn last,
            // at the bottom.
            var windows = Application.Current.Windows.OfType<Window>().Where(w => PcitureTable.PublishGroup(w.GetType().Name, Strings.PublishGroup110)).Where(w => w.IsVisible && w.IsLoaded && w.IsInitialized).OrderBy(w => w.IsActive);

            var visual = new DrawingVisual();

            using (var context = visual.RenderOpen())
            {
                foreach (var window in windows)
                {
                    var size = window.RenderSize;
                    var brush = new VisualBrush(window);
                    context.DrawRectangle(brush, null, new Rect(new Point(0, height), size));

                    if (size.Width > width)
                        width = size.Width;

                    height += size.Height;
                }
            }

            // The width is the widest window and the height is the sum of all heights. For
            // example, windows of 800x600 and 400x300 give an 800x900 bitmap at 96 DPI.
            var bitmap = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            var stream = new MemoryStream();
            encoder.Save(stream);
            // GetBuffer returns the stream's whole internal buffer, which can be longer than the
            // PNG data written to it.
            return stream.GetBuffer();
        }

        public static byte[] PublishGroup(TimeSpan timeout)
        {
            // On the dispatcher thread the method renders directly, because queuing the work and
            // then blocking that same thread would only wait out the timeout.
            if (Thread.CurrentThread.ManagedThreadId == ServerInvoker.Current.Dispatcher.Thread.ManagedThreadId)
                return PublishGroup();

            var done = new ManualResetEvent(false);
            // This value is returned when rendering throws or does not finish within the timeout.
            byte[] screenshot = WindowAttribute.colorInstance;
            ServerInvoker.Current.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    screenshot = PublishGroup();
                }
                catch { }
                done.Set();
            });
            var signaled = done.WaitOne(timeout);
            return screenshot;
        }
    }
}
