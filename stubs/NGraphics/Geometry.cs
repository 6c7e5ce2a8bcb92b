// Stand-in for the NGraphics library (not served by any registry): geometry, colours, brushes,
// pens, fonts and path operations, with only the members the program uses.
using System;

namespace NGraphics
{
    public struct Size
    {
        public double Width;
        public double Height;

        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }

    public struct Point
    {
        public double X;
        public double Y;

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Rect
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;

        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Rect(Size size) : this(0, 0, size.Width, size.Height)
        {
        }

        public double Left => X;
        public double Top => Y;
        public double Right => X + Width;
        public double Bottom => Y + Height;
        public Size Size => new Size(Width, Height);

        /// <summary>Grows the rectangle by dx on the left and right and dy on the top and bottom; negative values shrink it.</summary>
        public void Inflate(double dx, double dy)
        {
            X -= dx;
            Y -= dy;
            Width += 2 * dx;
            Height += 2 * dy;
        }
    }

    /// <summary>A colour with components from 0 to 1.</summary>
    public struct Color
    {
        public double Red;
        public double Green;
        public double Blue;
        public double Alpha;

        public Color(double red, double green, double blue, double alpha = 1.0)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        /// <summary>The same colour with another alpha.</summary>
        public Color WithAlpha(double alpha) => new Color(Red, Green, Blue, alpha);

        /// <summary>From hue, saturation and brightness, each from 0 to 1.</summary>
        public static Color FromHSB(double hue, double saturation, double brightness, double alpha = 1.0)
        {
            if (saturation <= 0)
                return new Color(brightness, brightness, brightness, alpha);
            double h = (hue - Math.Floor(hue)) * 6.0;
            int sector = (int)Math.Floor(h);
            double f = h - sector;
            double p = brightness * (1 - saturation);
            double q = brightness * (1 - saturation * f);
            double t = brightness * (1 - saturation * (1 - f));
            switch (sector)
            {
                case 0: return new Color(brightness, t, p, alpha);
                case 1: return new Color(q, brightness, p, alpha);
                case 2: return new Color(p, brightness, t, alpha);
                case 3: return new Color(p, q, brightness, alpha);
                case 4: return new Color(t, p, brightness, alpha);
                default: return new Color(brightness, p, q, alpha);
            }
        }
    }

    public static class Colors
    {
        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color White = new Color(1, 1, 1);
        public static readonly Color LightGray = new Color(0.827, 0.827, 0.827);
        public static readonly Color Clear = new Color(0, 0, 0, 0);
    }

    public abstract class Brush
    {
    }

    public class SolidBrush : Brush
    {
        public SolidBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class Pen
    {
        public Pen(Color color, double width = 1.0)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; set; }
        public double Width { get; set; }
    }

    public class Font
    {
        public Font(string family, double size)
        {
            Family = family;
            Size = size;
        }

        public string Family { get; set; }
        public double Size { get; set; }
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right,
    }

    public class TextMetrics
    {
        public double Width { get; set; }
        public double Ascent { get; set; }
        public double Descent { get; set; }
        public Size Size => new Size(Width, Ascent + Descent);
    }

    public abstract class PathOp
    {
    }

    public class MoveTo : PathOp
    {
        public MoveTo(double x, double y) : this(new Point(x, y)) { }
        public MoveTo(Point point) { Point = point; }
        public Point Point { get; }
    }

    public class LineTo : PathOp
    {
        public LineTo(double x, double y) : this(new Point(x, y)) { }
        public LineTo(Point point) { Point = point; }
        public Point Point { get; }
    }

    public class ClosePath : PathOp
    {
    }
}
