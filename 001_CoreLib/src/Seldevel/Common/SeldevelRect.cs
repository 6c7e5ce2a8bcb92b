using System;
using System.Globalization;
using System.Linq;
using CoreLib;

namespace Seldevel.Common
{
    /// <summary>
    /// A rectangle given by its position and size.
    /// </summary>
    public class SeldevelRect
    {
        /// <summary>
        /// Default constructor.  Initializes x, y, width, and height to 0.
        /// </summary>
        public SeldevelRect() { }

        /// <summary>
        /// Constructor.  Sets x, y, width, and height to the passed in values.
        /// </summary>
        /// <param name="x">The x coordinate of the SeldevelRect.</param>
        /// <param name="y">The y coordinate of the SeldevelRect.</param>
        /// <param name="width">The width of the SeldevelRect.</param>
        /// <param name="height">The height of the SeldevelRect.</param>
        public SeldevelRect(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        /// <summary>
        /// Invariant culture keeps the decimal separator a period, so the text parses back the same
        /// way under any locale.
        /// </summary>
        public override string ToString()
        {
            var separator = ViewTree.PublishGroup(214);
            var parts = QueueTree.PublishGroup(4);
            parts[0] = X.ToString(CultureInfo.InvariantCulture);
            parts[1] = Y.ToString(CultureInfo.InvariantCulture);
            parts[2] = Width.ToString(CultureInfo.InvariantCulture);
            parts[3] = Height.ToString(CultureInfo.InvariantCulture);

            return String.Join(separator, parts);
        }

        /// <summary>
        /// Splits on commas and needs at least four parts; fewer throws, and any extra parts are
        /// ignored. It returns a new rectangle and leaves this one unchanged.
        /// </summary>
        public SeldevelRect Parse(string str)
        {
            var text = str;
            var separators = TemplateFactory.PublishGroup(1);
            separators[0] = ',';
            var parts = text.Split(separators);

            // Invariant culture matches ToString, so "1.5,2,10,20" gives X 1.5, Y 2, width 10 and
            // height 20.
            return new SeldevelRect { X = float.Parse(parts[0], CultureInfo.InvariantCulture), Y = float.Parse(parts[1], CultureInfo.InvariantCulture), Width = float.Parse(parts[2], CultureInfo.InvariantCulture), Height = float.Parse(parts[3], CultureInfo.InvariantCulture) };
        }
    }
}
