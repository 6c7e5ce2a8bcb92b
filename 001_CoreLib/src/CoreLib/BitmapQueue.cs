/*
 * Tracks a time window over trace data, called the focus (a right edge plus a period), and a
 * separate time-graph range, and keeps the focus in step with whichever of four interaction modes
 * is active. Setting InteractionMode, MostRecentTrace, IsLiveScrolling or the time-graph values
 * pushes new values into FocusRightTime and FocusPeriod. Each change raises one of the
 * parameterless events so listeners can react. FindAssistant turns the current focus into a "Data
 * from ... to ..." caption, and CloseComponent clears the time fields without raising events. The
 * static helpers convert the All and TimeGraph modes to and from short strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MagHubClient;

namespace CoreLib
{
    public class BitmapQueue
    {
        public enum PackageCollection
        {
            TimeGraph, All, Live, Fixed
        }

        /// <summary>
        /// Only All and TimeGraph have entries, so PublishGroup throws KeyNotFoundException when
        /// given Live or Fixed.
        /// </summary>
        private static Dictionary<PackageCollection, string> modeStrings = new Dictionary<PackageCollection, string>() {
            { PackageCollection.All, "0.8" },
            { PackageCollection.TimeGraph, "1s" },
        };

        public static string PublishGroup(PackageCollection mode)
        {
            return modeStrings[mode];
        }

        /// <summary>
        /// All is tested before TimeGraph, so text holding both markers maps to All; for example
        /// "0.80" yields All, "1s" yields TimeGraph, and text with neither marker yields null.
        /// </summary>
        public static PackageCollection? QuoteDrive(string text)
        {
            // Perform contains search, since the strings will probably be serialized as longer stuff like 2.00 or 1.00, depending on double version.
            if (text.IndexOf(modeStrings[PackageCollection.All], StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return PackageCollection.All;
            }
            else if (text.IndexOf(modeStrings[PackageCollection.TimeGraph], StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return PackageCollection.TimeGraph;
            }

            return null;
        }

        public event Action NavigateControl;
        /// <summary>
        /// True in All and Live, follows IsLiveScrolling in TimeGraph, and false in Fixed.
        /// </summary>
        public bool InstantTraceGraphHostUpdates
        {
            get
            {
                switch (InteractionMode)
                {
                    case PackageCollection.All:
                    case PackageCollection.Live:
                        return true;
                    case PackageCollection.TimeGraph:
                        return IsLiveScrolling;
                    default:
                        return false;
                }
            }
        }

        PackageCollection interactionMode;
        public PackageCollection InteractionMode
        {
            get
            {
                return interactionMode;
            }
            set
            {
                // This runs before the change check and before the field is overwritten, so it
                // saves the period of the mode being left (Fixed or Live) as the default that
                // Fixed and Live later restore; setting the same mode again also re-saves it.
                if (interactionMode == PackageCollection.Fixed || interactionMode == PackageCollection.Live)
                {
                    DefaultFocusPeriod = FocusPeriod;
                }

                if (interactionMode != value)
                {
                    interactionMode = value;

                    if (value == PackageCollection.TimeGraph)
                    {
                        AllocateFile();
                    }
                    else if (value == PackageCollection.All)
                    {
                        FindXmlFile();
                    }
                    else if (value == PackageCollection.Live)
                    {
                        // Live pins the right edge to the newest trace; each of these two setters
                        // raises UnregisterPlugin on its own if its value changes.
                        FocusRightTime = MostRecentTrace;
                        FocusPeriod = DefaultFocusPeriod;
                    }
                    else if (value == PackageCollection.Fixed)
                    {
                        FocusPeriod = DefaultFocusPeriod;
                    }

                    // Raised only when the mode actually changes, after the focus has been updated
                    // for the new mode.
                    if (NavigateControl != null)
                    {
                        NavigateControl();
                    }
                }
            }
        }

        /// <summary>
        /// Copies the time-graph window into the focus, writing the backing fields instead of the
        /// properties so UnregisterPlugin fires once for the pair, and not at all when the focus
        /// already matches.
        /// </summary>
        void AllocateFile()
        {
            if (FocusPeriod != TimeGraphPeriod || FocusRightTime != TimeGraphRightTime)
            {
                focusPeriod = TimeGraphPeriod;
                focusRightTime = TimeGraphRightTime;

                if (UnregisterPlugin != null)
                {
                    UnregisterPlugin();
                }
            }
        }

        /// <summary>
        /// Stretches the focus to cover every trace: with OldestTrace 10:00 and MostRecentTrace
        /// 10:30 the right edge becomes 10:30 and the period 30 minutes, so FocusLeftTime is 10:00;
        /// UnregisterPlugin fires once, only if something moved.
        /// </summary>
        void FindXmlFile()
        {
            if (FocusRightTime != MostRecentTrace || FocusLeftTime != OldestTrace)
            {
                focusRightTime = MostRecentTrace;
                focusPeriod = MostRecentTrace - OldestTrace;

                if (UnregisterPlugin != null)
                {
                    UnregisterPlugin();
                }
            }
        }

        public event Action DisableDatabase;
        DateTime mostRecentTrace;
        public DateTime MostRecentTrace
        {
            get
            {
                return mostRecentTrace;
            }
            set
            {
                // Live and All modes move the focus to follow the new time, and live scrolling
                // drags the time-graph edge along, which in TimeGraph mode moves the focus in
                // turn; DisableDatabase fires after those updates.
                if (mostRecentTrace != value)
                {
                    mostRecentTrace = value;

                    if (InteractionMode == PackageCollection.Live)
                    {
                        FocusRightTime = value;
                    }
                    else if (InteractionMode == PackageCollection.All)
                    {
                        FindXmlFile();
                    }

                    if (IsLiveScrolling)
                    {
                        TimeGraphRightTime = value;
                    }

                    if (DisableDatabase != null)
                    {
                        DisableDatabase();
                    }
                }
            }
        }

        DateTime oldestTrace;
        public DateTime OldestTrace
        {
            get
            {
                return oldestTrace;
            }
            // Raises no event and does not refit the All-mode focus; the new value is used the
            // next time FindXmlFile runs.
            set
            {
                oldestTrace = value;
            }
        }
        public event Action UncheckPane;
        bool isLiveScrolling;
        public bool IsLiveScrolling
        {
            get
            {
                return isLiveScrolling;
            }
            set
            {
                if (isLiveScrolling != value)
                {
                    isLiveScrolling = value;
                    // Only switching on snaps the focus edge to the newest trace, and only in Live
                    // or TimeGraph; in TimeGraph this sets FocusRightTime directly and leaves
                    // TimeGraphRightTime unchanged.
                    if (IsLiveScrolling)
                    {
                        if (InteractionMode == PackageCollection.Live || InteractionMode == PackageCollection.TimeGraph)
                        {
                            FocusRightTime = MostRecentTrace;
                        }
                    }

                    if (UncheckPane != null)
                    {
                        UncheckPane();
                    }
                }
            }
        }
        public event Action QuoteBookmark;

        DateTime timeGraphRightTime;
        public DateTime TimeGraphRightTime
        {
            get
            {
                return timeGraphRightTime;
            }
            set
            {
                if (timeGraphRightTime != value)
                {
                    timeGraphRightTime = value;
                    // In TimeGraph mode the focus mirrors the time-graph edge; QuoteBookmark fires
                    // in every mode.
                    if (InteractionMode == PackageCollection.TimeGraph)
                    {
                        FocusRightTime = value;
                    }
                    if (QuoteBookmark != null)
                    {
                        QuoteBookmark();
                    }
                }
            }
        }

        TimeSpan timeGraphPeriod;
        public TimeSpan TimeGraphPeriod
        {
            get
            {
                return timeGraphPeriod;
            }
            set
            {
                if (timeGraphPeriod != value)
                {
                    timeGraphPeriod = value;
                    if (InteractionMode == PackageCollection.TimeGraph)
                    {
                        FocusPeriod = value;
                    }
                    if (QuoteBookmark != null)
                    {
                        QuoteBookmark();
                    }
                }
            }
        }

        public DateTime TimeGraphLeftTime
        {
            get
            {
                // A MinValue right edge counts as unset; subtracting a positive period from
                // DateTime.MinValue would throw ArgumentOutOfRangeException, so MinValue is
                // returned instead.
                if (TimeGraphRightTime != DateTime.MinValue)
                {
                    return TimeGraphRightTime - TimeGraphPeriod;
                }
                else
                {
                    return DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Raised whenever the focus window moves or resizes, by the two focus setters and by
        /// AllocateFile and FindXmlFile.
        /// </summary>
        public event Action UnregisterPlugin;
        DateTime focusRightTime;
        public DateTime FocusRightTime
        {
            get
            {
                return focusRightTime;
            }
            set
            {
                if (focusRightTime != value)
                {
                    focusRightTime = value;
                    if (UnregisterPlugin != null)
                    {
                        UnregisterPlugin();
                    }
                }
            }
        }
        TimeSpan defaultFocusPeriod;
        public TimeSpan DefaultFocusPeriod
        {
            get
            {
                return defaultFocusPeriod;
            }
            set
            {
                defaultFocusPeriod = value;
            }
        }

        TimeSpan focusPeriod;
        public TimeSpan FocusPeriod
        {
            get
            {
                return focusPeriod;
            }
            set
            {
                if (focusPeriod != value)
                {
                    focusPeriod = value;
                    if (UnregisterPlugin != null)
                    {
                        UnregisterPlugin();
                    }
                }
            }
        }
        public DateTime FocusLeftTime
        {
            get
            {
                // Same rule as TimeGraphLeftTime: a MinValue right edge gives a MinValue left
                // edge.
                if (FocusRightTime != DateTime.MinValue)
                {
                    return FocusRightTime - FocusPeriod;
                }
                else
                {
                    return DateTime.MinValue;
                }
            }
        }


        /// <summary>
        /// Builds the caption only when both focus edges are set and neither is MaxValue; otherwise
        /// the empty string is returned.
        /// </summary>
        public string FindAssistant(DateTime firstDataTime)
        {
            if (FocusLeftTime != DateTime.MinValue) { if (FocusLeftTime != DateTime.MaxValue) { if (FocusRightTime != DateTime.MinValue) { if (FocusRightTime != DateTime.MaxValue) {
                DateTime left;
                // Clamps the left edge to firstDataTime when the focus starts earlier, unless
                // firstDataTime is MinValue.
                if (firstDataTime != DateTime.MinValue && FocusLeftTime < firstDataTime) {
                    left = firstDataTime.ToLocalTime();
                } else {
                    left = FocusLeftTime.ToLocalTime();
                }
                DateTime right = FocusRightTime.ToLocalTime();
                // A span over one hour sets the flag for both ends: 09:00 to 11:00 gives true,
                // 09:00 to 09:45 gives false; each end also gets its own flag for lying more than
                // a day before now.
                var containsDays = (right - left) > TimeSpan.FromHours(1);
                return String.Format("Data from {0} to {1}", TextFileToken.GetCompleteComponents(left, DateTime.Now - left > TimeSpan.FromDays(1), containsDays), TextFileToken.GetCompleteComponents(right, DateTime.Now - right > TimeSpan.FromDays(1), containsDays));
            } } } }
            return String.Empty;
        }

        /// <summary>
        /// Writes the fields directly, so no events fire; the periods, the live-scrolling flag and
        /// the mode keep their values.
        /// </summary>
        public void CloseComponent()
        {
            timeGraphRightTime = DateTime.MinValue;
            focusRightTime = DateTime.MinValue;

            mostRecentTrace = DateTime.MinValue;
            oldestTrace = DateTime.MinValue;
        }
    }
}
