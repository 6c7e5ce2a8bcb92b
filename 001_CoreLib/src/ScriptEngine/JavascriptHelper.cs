using System;
using Seldevel.Utils;

namespace ScriptEngine
{
    /// <summary>
    /// A class that helps interfacing/testing .NET<->Javascript methods/libraries/methedology
    /// </summary>
    public class JavascriptHelper
    {
        /// <summary>Initializes a new instance of the <see cref="JavascriptHelper"/> class.</summary>
        public JavascriptHelper()
        {
        }

        /// <summary>Converts the <see cref="T:TimeSpan" /> to a string.</summary>
        /// <param name="timeSpan">The time span.</param>
        /// <returns>System.String.</returns>
        public string TimeSpanToDisplay(TimeSpan timeSpan)
        {
            return TimeSpanParser.TimeSpanToDisplay(timeSpan);
        }

        /// <summary>Converts a string to a <see cref="T:TimeSpan" />.</summary>
        /// <param name="timeString">The time string.</param>
        /// <returns>TimeSpan.</returns>
        public TimeSpan TimeSpanFromString(string timeString)
        {
            return TimeSpanParser.TimeSpanFromString(timeString);
        }
    }
}
