using System;
using System.Linq;

namespace CoreLib
{
    /// <summary>
    /// The local time zone as graph captions show it.
    /// </summary>
    public static class LocalTime
    {
        /// <summary>
        /// The initials of the local zone's current name, with a leading space, for example
        /// " CET"; a zone whose name is already short (such as "UTC") keeps it.
        /// </summary>
        public static string TimeZoneAbbreviation
        {
            get
            {
                var zone = TimeZoneInfo.Local;
                string name = zone.IsDaylightSavingTime(DateTime.Now) ? zone.DaylightName : zone.StandardName;
                if (string.IsNullOrEmpty(name) || !name.Contains(' '))
                    return " " + name;
                return " " + new string(name.Split(' ').Where(w => w.Length > 0).Select(w => w[0]).ToArray());
            }
        }
    }
}
