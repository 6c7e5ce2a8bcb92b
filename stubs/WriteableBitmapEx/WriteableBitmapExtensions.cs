// Stand-in for the WriteableBitmapEx library (not served by any registry): the drawing calls the
// program's graphs make on a Pbgra32 WriteableBitmap, written from those calls. Lines are drawn
// without anti-aliasing.
using System.Runtime.InteropServices;

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Keeps the bitmap locked while a batch of drawing calls runs; disposing marks it changed.
    /// </summary>
    public struct BitmapContext : IDisposable
    {
        private readonly WriteableBitmap bitmap;

        public BitmapContext(WriteableBitmap bitmap)
        {
            this.bitmap = bitmap;
            bitmap.Lock();
        }

        public void Dispose()
        {
            bitmap.AddDirtyRect(new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight));
            bitmap.Unlock();
        }
    }

    public static class WriteableBitmapExtensions
    {
        public static BitmapContext GetBitmapContext(this WriteableBitmap bitmap)
        {
            return new BitmapContext(bitmap);
        }

        public static void Clear(this WriteableBitmap bitmap)
        {
            bitmap.Clear(Colors.Transparent);
        }

        public static void Clear(this WriteableBitmap bitmap, Color color)
        {
            bitmap.FillRectangle(0, 0, bitmap.PixelWidth, bitmap.PixelHeight, color);
        }

        /// <summary>
        /// Fills x1..x2 (exclusive) by y1..y2 (exclusive), clipped to the bitmap.
        /// </summary>
        public static void FillRectangle(this WriteableBitmap bitmap, int x1, int y1, int x2, int y2, Color color)
        {
            using (bitmap.GetBitmapContext())
            {
                for (int y = Math.Max(0, y1); y < Math.Min(y2, bitmap.PixelHeight); y++)
                    for (int x = Math.Max(0, x1); x < Math.Min(x2, bitmap.PixelWidth); x++)
                        SetPixel(bitmap, x, y, color);
            }
        }

        public static void DrawRectangle(this WriteableBitmap bitmap, int x1, int y1, int x2, int y2, Color color)
        {
            bitmap.DrawLineBresenham(x1, y1, x2, y1, color);
            bitmap.DrawLineBresenham(x2, y1, x2, y2, color);
            bitmap.DrawLineBresenham(x2, y2, x1, y2, color);
            bitmap.DrawLineBresenham(x1, y2, x1, y1, color);
        }

        public static void DrawLineAa(this WriteableBitmap bitmap, int x1, int y1, int x2, int y2, Color color, int strokeThickness)
        {
            for (int offset = 0; offset < Math.Max(1, strokeThickness); offset++)
                bitmap.DrawLineBresenham(x1, y1 + offset, x2, y2 + offset, color);
        }

        /// <summary>
        /// Draws the line pixel by pixel; points outside the bitmap or the clip rectangle are skipped.
        /// </summary>
        public static void DrawLineBresenham(this WriteableBitmap bitmap, int x1, int y1, int x2, int y2, Color color, Rect? clipRect = null)
        {
            using (bitmap.GetBitmapContext())
            {
                int dx = Math.Abs(x2 - x1), dy = -Math.Abs(y2 - y1);
                int stepX = x1 < x2 ? 1 : -1, stepY = y1 < y2 ? 1 : -1;
                int error = dx + dy;
                while (true)
                {
                    if (clipRect == null || clipRect.Value.Contains(x1, y1))
                        SetPixel(bitmap, x1, y1, color);
                    if (x1 == x2 && y1 == y2)
                        break;
                    int doubled = 2 * error;
                    if (doubled >= dy) { error += dy; x1 += stepX; }
                    if (doubled <= dx) { error += dx; y1 += stepY; }
                }
            }
        }

        private static void SetPixel(WriteableBitmap bitmap, int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= bitmap.PixelWidth || y >= bitmap.PixelHeight)
                return;
            int alpha = color.A;
            int pixel = (alpha << 24) | (color.R * alpha / 255 << 16) | (color.G * alpha / 255 << 8) | (color.B * alpha / 255);
            Marshal.WriteInt32(bitmap.BackBuffer, y * bitmap.BackBufferStride + x * 4, pixel);
        }
    }
}
