using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IxdaRex
{
    /// <summary>
    /// Takes a picture of a window's content as it is drawn on screen.
    /// </summary>
    public class WpfScreenshot
    {
        /// <summary>
        /// The element's rendering as a PNG image, ready to be saved to a stream.
        /// </summary>
        public Task<PngBitmapEncoder> TakeScreenshot(FrameworkElement element)
        {
            var bitmap = new RenderTargetBitmap((int)element.ActualWidth, (int)element.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            var image = new PngBitmapEncoder();
            image.Frames.Add(BitmapFrame.Create(bitmap));
            return Task.FromResult(image);
        }
    }
}
