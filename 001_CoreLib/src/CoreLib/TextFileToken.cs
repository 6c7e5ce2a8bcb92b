/*
 * Builds the labels for a time axis whose right edge is trait_.ViewRightTime and which spans
 * trait_.ViewPeriod across borderSize units. CreateLabels picks a round tick step from the time
 * covered by one unit and walks tick times from just before the left edge to past the right edge.
 * Each label comes from state_.PublishGroup, which is handed a callback to ShowTick; ShowTick
 * formats the text through GetCompleteComponents and measures it with the caller's stringWidth.
 * Labels that are too wide for the tick spacing, or that overlap the previous shown label, are
 * dropped, and the rest are returned left to right.
 */
using System;
using System.Globalization;
using System.Linq;

namespace CoreLib
{
    /// <summary>
    /// Text and layout for one tick label: X is the label's left edge, MarkOffset is the distance
    /// from that edge to the tick mark, and Width includes the margin.
    /// </summary>
    public class ReferenceInfo
    {
        public string Label { get; set; }

        public double X { get; set; }

        public double MarkOffset { get; set; }

        public double Width { get; set; }

        public bool HasDate { get; set; }

        public bool IsShowing { get; set; }
    }

    public class TextFileToken
    {
        private MenuScope state_;
        private CommandDictionary trait_;
        private static string timeSeparator;
        private const float margin = 8f;

        public TextFileToken(CommandDictionary trait, MenuScope state)
        {
            trait_ = trait;
            state_ = state;
        }

        /// <summary>
        /// Takes the span covered by 40 units of tickWidth and rounds it up to the next step in a
        /// fixed ladder; above 36 hours it rounds up to whole hours. Example: a tickWidth of
        /// 1,000,000 ticks gives 40,000,000 ticks, which is 4 s, so the step is 5 s.
        /// </summary>
        private TimeSpan getTimeLength(double tickWidth)
        {
            var secs = TimeSpan.FromTicks((long) (tickWidth*40));
            if (secs.TotalSeconds <= 5) return TimeSpan.FromSeconds(5);
            if (secs.TotalSeconds <= 10) return TimeSpan.FromSeconds(10);
            if (secs.TotalSeconds <= 15) return TimeSpan.FromSeconds(15);
            if (secs.TotalMinutes <= 1) return TimeSpan.FromMinutes(1);
            if (secs.TotalMinutes <= 2) return TimeSpan.FromMinutes(2);
            if (secs.TotalMinutes <= 5) return TimeSpan.FromMinutes(5);
            if (secs.TotalMinutes <= 10) return TimeSpan.FromMinutes(10);
            if (secs.TotalMinutes <= 15) return TimeSpan.FromMinutes(15);
            if (secs.TotalMinutes <= 30) return TimeSpan.FromMinutes(30);
            if (secs.TotalMinutes <= 60) return TimeSpan.FromMinutes(60);
            if (secs.TotalHours <= 2) return TimeSpan.FromHours(2);
            if (secs.TotalHours <= 3) return TimeSpan.FromHours(3);
            if (secs.TotalHours <= 4) return TimeSpan.FromHours(4);
            if (secs.TotalHours <= 6) return TimeSpan.FromHours(6);
            if (secs.TotalHours <= 12) return TimeSpan.FromHours(12);
            if (secs.TotalHours <= 24) return TimeSpan.FromHours(24);
            if (secs.TotalHours <= 36) return TimeSpan.FromHours(36);
            return TimeSpan.FromHours(Math.Ceiling(secs.TotalHours));
        }

        /// <summary>
        /// Formats the current time with "HH:mm" in the UI culture, where ":" becomes that
        /// culture's separator; any result without ":" is treated as ".". The value is cached in a
        /// static for the rest of the process.
        /// </summary>
        private static string TimeSeparator
        {
            get
            {
                if (timeSeparator == null)
                {
                    var dt = DateTime.Now;
                    var formatted = dt.ToString("HH:mm", CultureInfo.CurrentUICulture);
                    timeSeparator = formatted.Contains(":") ? ":" : ".";
                }
                return timeSeparator;
            }
        }

        public static ComponentInfo GetComponents(DateTime dt, bool time)
        {
            var dtfi = CultureInfo.CurrentCulture;
            string pattern;
            if (time)
                pattern = dtfi.DateTimeFormat.LongTimePattern;
            else
                pattern = dtfi.DateTimeFormat.ShortTimePattern;

            // Swapping "tt" to "TT" first lets a lone "t" be widened without touching pairs, so
            // both forms end as "tt"; spaces are then removed.
            pattern = pattern.Replace("tt", "TT").Replace("t", "TT").Replace("TT", "tt").Replace(" ", "");
            var formatted = dt.ToString(pattern, dtfi).ToLowerInvariant();

            // The split is done at most once, so First is the part before the first separator and
            // Last holds the rest, e.g. "14" and "30:00".
            var components = formatted.Split(new [] { TimeSeparator }, 2, StringSplitOptions.None);
            // If the output has no separator, the whole text goes into First with an empty
            // Separator.
            if (components.Length == 1)
            {
                return new ComponentInfo {First = formatted, Last = string.Empty, Separator = string.Empty};
            }
            return new ComponentInfo {First = components[0], Last = components[1], Separator = TimeSeparator};
        }

        public static string GetFormattedDate(DateTime dt)
        {
            var dtfi = CultureInfo.CurrentCulture;
            return dt.ToString(dtfi.DateTimeFormat.ShortDatePattern, dtfi);
        }

        public class ComponentInfo
        {
            public string First { get; set; }
            public string Last { get; set; }
            public string Separator { get; set; }

            public override string ToString()
            {
                return First + Separator + Last;
            }

            public static implicit operator string(ComponentInfo a)
            {
                return a.ToString();
            }
        }

        /// <summary>
        /// With first set, the short date is joined to the time by a space, and the time is
        /// rejoined with ":". Otherwise the time stays split at ":" so that the tick mark centres
        /// on it.
        /// </summary>
        public static ComponentInfo GetCompleteComponents(DateTime dt, bool first, bool time)
        {
            var components = GetComponents(dt, time);

            var ic = new ComponentInfo();
            if (first)
            {
                ic.First = GetFormattedDate(dt);
                ic.Separator = " ";
                ic.Last = components.First + ":" + components.Last;
            }
            else
            {
                ic.First = components.First;
                ic.Separator = ":";
                ic.Last = components.Last;
            }
            return ic;
        }

        private ReferenceInfo ShowTick(DateTime tickDate, bool skipHours, bool first, Func<string, double> stringWidth)
        {
            ReferenceInfo label = new ReferenceInfo();
            label.HasDate = first;

            var completeComponents = GetCompleteComponents(tickDate, first, skipHours);

            var first2 = stringWidth(completeComponents.First);
            var last = stringWidth(completeComponents.Last);
            var sep = stringWidth(completeComponents.Separator);

            label.Label = completeComponents.ToString();
            // This places the tick mark under the middle of the separator.
            label.MarkOffset = first2 + sep / 2;
            label.Width = first2 + sep + last + margin;
            return label;
        }

        public ReferenceInfo[] CreateLabels(Func<string, double> stringWidth, int borderSize)
        {
            if (trait_.ViewPeriod == TimeSpan.Zero || trait_.ViewRightTime == DateTime.MaxValue || trait_.ViewRightTime == DateTime.MinValue || borderSize == 0)
                return new ReferenceInfo[]{};

            // Ticks of view time per border unit.
            double tickWidth = trait_.ViewPeriod.Ticks / borderSize;
            var tickLength = getTimeLength(tickWidth);
            // Tick spacing in units, e.g. a 5 s step at 1,000,000 ticks per unit gives 50.
            var observends = (int) (tickLength.Ticks / tickWidth);
            var count = trait_.ViewPeriod.Ticks / tickLength.Ticks + 3;
            // round up for first label and enough for optimal rendering
            count += 3;
            var list = new ReferenceInfo[count]; // room for the times before and after

            var currentTime = trait_.ViewRightTime.ToLocalTime();
            // Floors the left edge (currentTime minus the period) to a multiple of the step and
            // adds one step, giving the first tick boundary after the left edge.
            var highTime = new DateTime(((currentTime.Ticks - trait_.ViewPeriod.Ticks) / tickLength.Ticks)* tickLength.Ticks + tickLength.Ticks);
            if (highTime == DateTime.MinValue || highTime == DateTime.MaxValue)
                return new ReferenceInfo[] { };
            // For sub-minute steps GetComponents receives true and uses the long time pattern.
            var skipHours = tickLength.TotalMinutes < 1;

            var lastOffset = Double.MinValue;
            var resultAt = 0;
            // Starting at -2 also tries two ticks left of the first boundary; the loop runs count
            // times, matching the array size.
            for (var i = -2; i < count - 2; i++)
            {
                var time = highTime.AddTicks(i*tickLength.Ticks);
                if (time == DateTime.MaxValue || time == DateTime.MinValue)
                    return new ReferenceInfo[] {};

                // Distances are measured from the right edge, so currentTime maps to borderSize
                // and the left edge maps to 0.
                var x = (float) (time.Subtract(currentTime).Ticks/tickWidth) + borderSize;
                // The date is included for ticks less than a day before now, or later.
                var first = time.AddDays(1) > DateTime.Now;

                var info = state_.PublishGroup(time, first, () => ShowTick(time, skipHours, first, stringWidth));
                info.IsShowing = true;

                info.X = x - info.MarkOffset;

                // A label wider than the spacing is kept only if its step index is a multiple of
                // (int)(Width/observends + 1); e.g. width 120 and spacing 50 give 3, so every
                // third tick is kept.
                if (info.Width > observends)
                {
                    if (observends == 0)
                    {
                        info.IsShowing = false;
                    }
                    else if (((long) Math.Round((double) (time.Ticks/tickLength.Ticks))%(int) (info.Width/observends + 1)) != 0)
                    {
                        info.IsShowing = false;
                    }
                }

                // lastOffset starts at Double.MinValue so the first candidate passes; each later
                // label must start right of the previous shown label's right end.
                if (info.X <= lastOffset)
                    info.IsShowing = false;

                if (info.IsShowing)
                {
                    lastOffset = (info.X + info.Width);
                    list[resultAt] = info;
                    resultAt++;
                }
            }

            // Trims the array to the number of shown labels.
            Array.Resize(ref list, resultAt);

            return list;
        }
    }
}
