/*
 * Holds a share target, share time and URL, and renders itself as the target followed by how long
 * ago it was shared.
 */
using System;
using Seldevel.Utils;

namespace IxdaRex
{
    public class BookmarkConverter
    {
        string target;
        DateTime shareTime;
        string url;

        public BookmarkConverter()
        {
        }

        public string Target { get { return target; } set { target = value; } }
        public DateTime ShareTime { get { return shareTime; } set { shareTime = value; } }
        public string URL { get { return url; } set { url = value; } }

        public override string ToString()
        {
            // Elapsed time is measured against the local clock on every call, so the text changes
            // between calls.
            return string.Concat(Target, " @ ", TimeSpanParser.TimeSpanToDisplay(DateTime.Now - ShareTime, true), " ");
        }
    }
}
