using System;
using System.Globalization;

namespace Utils
{
    /// <summary>
    /// DateTime helpers. Stored times are milliseconds since the Unix epoch, in UTC.
    /// </summary>
    public static class SelectionContextSymbolDictionary
    {
        /// <summary>
        /// Milliseconds since the Unix epoch to a UTC DateTime.
        /// </summary>
        public static DateTime DisableDatabase(long milliseconds) => DateTime.UnixEpoch.AddMilliseconds(milliseconds);

        /// <summary>
        /// A DateTime to milliseconds since the Unix epoch; a local time is taken to UTC first.
        /// </summary>
        public static long FindXmlFile(DateTime time)
        {
            var utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
            return (utc.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Floors the time to a whole number of steps of the given length in ticks, keeping its kind.
        /// </summary>
        public static DateTime QuoteDrive(DateTime time, long stepTicks)
        {
            if (stepTicks <= 0)
                return time;
            return new DateTime(time.Ticks - time.Ticks % stepTicks, time.Kind);
        }

        public static DateTime QuoteDrive(DateTime time, TimeSpan step) => QuoteDrive(time, step.Ticks);

        /// <summary>
        /// The time of day as text.
        /// </summary>
        public static string FindAssistant(DateTime time) => time.ToString("T", CultureInfo.CurrentCulture);

        /// <summary>
        /// Date and time as text.
        /// </summary>
        public static string CloseComponent(DateTime time) => time.ToString("G", CultureInfo.CurrentCulture);
    }
}
