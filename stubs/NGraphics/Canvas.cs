// Stand-in for the NGraphics library (not served by any registry): the canvas interfaces, the
// extension helpers the program calls, and the platforms, all drawing through SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace NGraphics
{
    public interface ICanvas
    {
        void SaveState();
        void RestoreState();
        void Translate(double dx, double dy);
        void Scale(double sx, double sy);
        void Rotate(double degrees);
        TextMetrics MeasureText(string text, Font font);
        void DrawText(string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null);
        void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null);
        void DrawRectangle(Rect frame, Pen pen = null, Brush brush = null);
        void DrawEllipse(Rect frame, Pen pen = null, Brush brush = null);
    }

    public interface IImage
    {
        Size Size { get; }
        void SaveAsPng(Stream stream);
    }

    public interface IImageCanvas : ICanvas
    {
        IImage GetImage();
    }

    public interface IPlatform
    {
        IImageCanvas CreateImageCanvas(Size size, double scale = 1.0, bool transparency = true);
    }

    public static class Platforms
    {
        public static IPlatform Current { get; private set; } = new SystemDrawingPlatform();

        public static void SetPlatform<T>() where T : IPlatform, new()
        {
            Current = new T();
        }
    }

    /// <summary>The WPF platform of the library; here it draws with SkiaSharp like the other.</summary>
    public class PresentationFoundationPlatform : IPlatform
    {
        public IImageCanvas CreateImageCanvas(Size size, double scale = 1.0, bool transparency = true) => new SkiaImageCanvas(size, scale, transparency);
    }

    /// <summary>The System.Drawing platform of the library; here it draws with SkiaSharp.</summary>
    public class SystemDrawingPlatform : IPlatform
    {
        public IImageCanvas CreateImageCanvas(Size size, double scale = 1.0, bool transparency = true) => new SkiaImageCanvas(size, scale, transparency);
    }

    public static class CanvasEx
    {
        public static void Translate(this ICanvas canvas, double dx, double dy) => canvas.Translate(dx, dy);
        public static void Scale(this ICanvas canvas, double sx, double sy) => canvas.Scale(sx, sy);
        public static void Rotate(this ICanvas canvas, double degrees) => canvas.Rotate(degrees);

        public static void FillRectangle(this ICanvas canvas, double x, double y, double width, double height, Color color) =>
            canvas.DrawRectangle(new Rect(x, y, width, height), null, new SolidBrush(color));

        public static void FillRectangle(this ICanvas canvas, Rect frame, Color color) => canvas.DrawRectangle(frame, null, new SolidBrush(color));

        public static void FillRectangle(this ICanvas canvas, Rect frame, Brush brush) => canvas.DrawRectangle(frame, null, brush);

        public static void StrokeRectangle(this ICanvas canvas, Rect frame, Color color, double width = 1.0) => canvas.DrawRectangle(frame, new Pen(color, width));

        public static void DrawRectangle(this ICanvas canvas, Rect frame, Pen pen = null, Brush brush = null) => canvas.DrawRectangle(frame, pen, brush);

        public static void DrawRectangle(this ICanvas canvas, double x, double y, double width, double height, Pen pen = null, Brush brush = null) =>
            canvas.DrawRectangle(new Rect(x, y, width, height), pen, brush);

        public static void DrawEllipse(this ICanvas canvas, double x, double y, double width, double height, Pen pen = null, Brush brush = null) =>
            canvas.DrawEllipse(new Rect(x, y, width, height), pen, brush);

        public static void DrawLine(this ICanvas canvas, double x1, double y1, double x2, double y2, Color color, double width = 1.0) =>
            canvas.DrawPath(new PathOp[] { new MoveTo(x1, y1), new LineTo(x2, y2) }, new Pen(color, width));

        /// <summary>Text whose baseline starts at the point.</summary>
        public static void DrawText(this ICanvas canvas, string text, Point point, Font font, Brush brush)
        {
            var metrics = canvas.MeasureText(text, font);
            canvas.DrawText(text, new Rect(point.X, point.Y, metrics.Width, metrics.Size.Height), font, TextAlignment.Left, null, brush);
        }
    }

    /// <summary>
    /// An image canvas on a SkiaSharp bitmap. A frame given to DrawText has its text's baseline
    /// at its Y.
    /// </summary>
    public class SkiaImageCanvas : IImageCanvas
    {
        readonly SKBitmap bitmap;
        readonly SKCanvas canvas;
        readonly double scale;

        public SkiaImageCanvas(Size size, double scale, bool transparency)
        {
            this.scale = scale;
            bitmap = new SKBitmap(Math.Max(1, (int)Math.Ceiling(size.Width * scale)), Math.Max(1, (int)Math.Ceiling(size.Height * scale)));
            canvas = new SKCanvas(bitmap);
            canvas.Clear(transparency ? SKColors.Transparent : SKColors.White);
            canvas.Scale((float)scale);
        }

        public void SaveState() => canvas.Save();
        public void RestoreState() => canvas.Restore();
        public void Translate(double dx, double dy) => canvas.Translate((float)dx, (float)dy);
        public void Scale(double sx, double sy) => canvas.Scale((float)sx, (float)sy);
        public void Rotate(double degrees) => canvas.RotateDegrees((float)degrees);

        static SKFont ToFont(Font font) => new SKFont(SKTypeface.FromFamilyName(font.Family) ?? SKTypeface.Default, (float)font.Size);

        static SKColor ToColor(Color color) => new SKColor(Channel(color.Red), Channel(color.Green), Channel(color.Blue), Channel(color.Alpha));

        static byte Channel(double value) => (byte)Math.Round(Math.Clamp(value, 0, 1) * 255);

        static SKPaint Fill(Brush brush) => brush is SolidBrush solid ? new SKPaint { Color = ToColor(solid.Color), Style = SKPaintStyle.Fill, IsAntialias = true } : null;

        static SKPaint Stroke(Pen pen) => pen == null ? null : new SKPaint { Color = ToColor(pen.Color), StrokeWidth = (float)pen.Width, Style = SKPaintStyle.Stroke, IsAntialias = true };

        public TextMetrics MeasureText(string text, Font font)
        {
            using (var skFont = ToFont(font))
            {
                var metrics = skFont.Metrics;
                return new TextMetrics { Width = skFont.MeasureText(text ?? string.Empty), Ascent = -metrics.Ascent, Descent = metrics.Descent };
            }
        }

        public void DrawText(string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null)
        {
            using (var skFont = ToFont(font))
            using (var paint = Fill(brush ?? new SolidBrush(Colors.Black)))
            {
                float width = skFont.MeasureText(text ?? string.Empty);
                double x = alignment == TextAlignment.Right ? frame.Right - width : alignment == TextAlignment.Center ? frame.X + (frame.Width - width) / 2 : frame.X;
                canvas.DrawText(text ?? string.Empty, (float)x, (float)frame.Y, skFont, paint);
            }
        }

        public void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null)
        {
            using (var path = new SKPath())
            {
                foreach (var op in ops)
                {
                    switch (op)
                    {
                        case MoveTo move: path.MoveTo((float)move.Point.X, (float)move.Point.Y); break;
                        case LineTo line: path.LineTo((float)line.Point.X, (float)line.Point.Y); break;
                        case ClosePath _: path.Close(); break;
                    }
                }
                Paint(pen, brush, paint => canvas.DrawPath(path, paint));
            }
        }

        public void DrawRectangle(Rect frame, Pen pen = null, Brush brush = null) =>
            Paint(pen, brush, paint => canvas.DrawRect((float)frame.X, (float)frame.Y, (float)frame.Width, (float)frame.Height, paint));

        public void DrawEllipse(Rect frame, Pen pen = null, Brush brush = null) =>
            Paint(pen, brush, paint => canvas.DrawOval(new SKRect((float)frame.Left, (float)frame.Top, (float)frame.Right, (float)frame.Bottom), paint));

        void Paint(Pen pen, Brush brush, Action<SKPaint> draw)
        {
            using (var fill = Fill(brush))
                if (fill != null)
                    draw(fill);
            using (var stroke = Stroke(pen))
                if (stroke != null)
                    draw(stroke);
        }

        public IImage GetImage()
        {
            canvas.Flush();
            return new SkiaImage(SKImage.FromBitmap(bitmap), new Size(bitmap.Width / scale, bitmap.Height / scale));
        }
    }

    public class SkiaImage : IImage
    {
        readonly SKImage image;

        public SkiaImage(SKImage image, Size size)
        {
            this.image = image;
            Size = size;
        }

        public Size Size { get; }

        public void SaveAsPng(Stream stream)
        {
            using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                data.SaveTo(stream);
        }
    }
}
