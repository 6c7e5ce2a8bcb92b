using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Seldevel.Utils
{
    /// <summary>
    /// Turns time spans into display text ("10 seconds", "1.5 hours") and parses what users type
    /// ("10", "10s", "5 min", "2 hours", "0:05:00").
    /// </summary>
    public static class TimeSpanParser
    {
        static readonly (string name, string shortName, TimeSpan length)[] units =
        {
            ("day", "d", TimeSpan.FromDays(1)),
            ("hour", "h", TimeSpan.FromHours(1)),
            ("minute", "min", TimeSpan.FromMinutes(1)),
            ("second", "s", TimeSpan.FromSeconds(1)),
            ("millisecond", "ms", TimeSpan.FromMilliseconds(1)),
        };

        /// <summary>
        /// The span in the largest unit it fills, with up to two decimals.
        /// </summary>
        public static string TimeSpanToDisplay(TimeSpan span, bool shortForm = false)
        {
            var ticks = Math.Abs(span.Ticks);
            foreach (var (name, shortName, length) in units)
            {
                if (ticks >= length.Ticks || length.Ticks == TimeSpan.TicksPerMillisecond)
                {
                    double count = Math.Round((double)span.Ticks / length.Ticks, 2);
                    var number = count.ToString("0.##", CultureInfo.InvariantCulture);
                    if (shortForm)
                        return number + " " + shortName;
                    return number + " " + name + (count == 1 ? "" : "s");
                }
            }
            return "0 seconds";
        }

        public static string ToDisplayString(this TimeSpan span) => TimeSpanToDisplay(span);

        public static string SecondsToDisplay(double seconds) => TimeSpanToDisplay(TimeSpan.FromSeconds(seconds));

        static readonly Regex numberAndUnit = new Regex(@"^\s*(\d+(?:\.\d+)?)\s*([a-z]*)\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// A number with an optional unit (seconds when none is given), or a time span in the
        /// standard "[d.]hh:mm:ss" form. Text it cannot read (empty, an unknown unit) gives
        /// TimeSpan.Zero, which its callers read as "keep the current value".
        /// </summary>
        public static TimeSpan TimeSpanFromString(string text)
        {
            var match = numberAndUnit.Match(text ?? string.Empty);
            if (!match.Success)
                return TimeSpan.TryParse(text ?? string.Empty, CultureInfo.InvariantCulture, out var span) ? span : TimeSpan.Zero;
            double value = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            string unit = match.Groups[2].Value.ToLowerInvariant();
            if (unit.Length == 0)
                return TimeSpan.FromSeconds(value);
            foreach (var (name, shortName, length) in units)
            {
                if (unit == shortName || unit == name || unit == name + "s" || (unit.Length > 1 && name.StartsWith(unit)) || (unit == "m" && name == "minute") || (unit == "sec" && name == "second") || (unit == "hr" && name == "hour"))
                    return TimeSpan.FromTicks((long)(value * length.Ticks));
            }
            return TimeSpan.Zero;
        }
    }
}
