/*
 * Holds persisted application settings as properties, each marked with SerializableSetting and
 * most carrying default text. PublishGroup must run first, because it creates the SettingsFile in
 * the local data path for this object and loads it. QuoteDrive saves through that same
 * SettingsFile, and before PublishGroup settingsFile is null. The constructor assigns some
 * starting values before any load.
 */
using System;
using System.Collections.Generic;
using System.Media;
using System.Runtime.ConstrainedExecution;
using IxdaRex.WPF;
using Seldevel.Common;

namespace IxdaRex
{
    public class ToolbarHelper : SerializableSettings
    {
        private string pp2ImportDirectory;

        [SerializableSetting("")]
        public string PP2ImportDirectory
        {
            get
            {
                return pp2ImportDirectory;
            }
            set
            {
                pp2ImportDirectory = value;
            }
        }

        private List<string> targetHistory;
        /// <summary>
        /// The default text holds seven comma-separated entries, some with an ipv4: or ipv6:
        /// prefix. CommandList builds its displayed items from this list and keeps the most
        /// recently used target at index 0.
        /// </summary>
        [SerializableSetting("www.vendor.example,www.akamai.com,www.twitter.com,www.google.com,ipv6:www.google.com,ipv4:www.google.com,203.0.113.10")]
        public List<string> TargetHistory
        {
            get
            {
                return targetHistory;
            }
            set
            {
                targetHistory = value;
            }
        }

        private string shareHistory;
        [SerializableSetting("")]
        public string ShareHistory
        {
            get
            {
                return shareHistory;
            }
            set
            {
                shareHistory = value;
            }
        }

        private bool debugMode;
        [SerializableSetting("false")]
        public bool DebugMode
        {
            get
            {
                return debugMode;
            }
            set
            {
                debugMode = value;
            }
        }

        private float splitterBarLocation;
        [SerializableSetting("-1")]
        public float SplitterBarLocation
        {
            get
            {
                return splitterBarLocation;
            }
            set
            {
                splitterBarLocation = value;
            }
        }

        private SettingsFile settingsFile;
        /// <summary>
        /// Each call creates a new SettingsFile, which replaces the one QuoteDrive uses, and loads
        /// the file again into this object's properties.
        /// </summary>
        public void PublishGroup()
        {
            settingsFile = new SettingsFile(DataPaths.GetLocalDataPath(DataPaths.SelectionType.Auto)
                , MemoryConverter.PublishGroup(14491), this);
            settingsFile.Load();
        }

        /// <summary>
        /// Edits to properties or to the TargetHistory list are written out only when this runs.
        /// </summary>
        public void QuoteDrive()
        {
            settingsFile.Save();
        }

        private string mainWindowPlacement;
        [SerializableSetting("")]
        public string MainWindowPlacement
        {
            get
            {
                return mainWindowPlacement;
            }
            set
            {
                mainWindowPlacement = value;
            }
        }

        private TimeSpan defaultTraceInterval;
        [SerializableSetting("00:00:02:5000000")]
        public TimeSpan DefaultTraceInterval
        {
            get
            {
                return defaultTraceInterval;
            }
            set
            {
                defaultTraceInterval = value;
            }
        }

        private string defaultTargetColumnState;
        [SerializableSetting("")]
        public string DefaultTargetColumnState
        {
            get
            {
                return defaultTargetColumnState;
            }
            set
            {
                defaultTargetColumnState = value;
            }
        }

        private string defaultSummaryColumnState;
        [SerializableSetting("")]
        public string DefaultSummaryColumnState
        {
            get
            {
                return defaultSummaryColumnState;
            }
            set
            {
                defaultSummaryColumnState = value;
            }
        }

        private TimeSpan defaultTimegraphTime;
        [SerializableSetting("00:10:00:0000000")]
        public TimeSpan DefaultTimegraphTime
        {
            get
            {
                return defaultTimegraphTime;
            }
            set
            {
                defaultTimegraphTime = value;
            }
        }

        private TimeSpan defaultTimegraphFocus;
        [SerializableSetting("00:10:00:0000000")]
        public TimeSpan DefaultTimegraphFocus
        {
            get
            {
                return defaultTimegraphFocus;
            }
            set
            {
                defaultTimegraphFocus = value;
            }
        }

        private string supportTicketEmail;
        [SerializableSetting("")]
        public string SupportTicketEmail
        {
            get
            {
                return supportTicketEmail;
            }
            set
            {
                supportTicketEmail = value;
            }
        }

        private string supportTicketName;
        [SerializableSetting("")]
        public string SupportTicketName
        {
            get
            {
                return supportTicketName;
            }
            set
            {
                supportTicketName = value;
            }
        }

        private bool supportTicketSendImage;
        [SerializableSetting("true")]
        public bool SupportTicketSendImage
        {
            get
            {
                return supportTicketSendImage;
            }
            set
            {
                supportTicketSendImage = value;
            }
        }

        private string lastCheckedVersionNumber;
        [SerializableSetting("")]
        public string LastCheckedVersionNumber
        {
            get
            {
                return lastCheckedVersionNumber;
            }
            set
            {
                lastCheckedVersionNumber = value;
            }
        }

        private DateTime lastVersionCheckDate;
        /// <summary>
        /// This setting and DelayVersionNotificationTill give no default text in their attribute,
        /// unlike the others, so their constructor values are their only starting values.
        /// </summary>
        [SerializableSetting()]
        public DateTime LastVersionCheckDate
        {
            get
            {
                return lastVersionCheckDate;
            }
            set
            {
                lastVersionCheckDate = value;
            }
        }

        private NotifyVersionMethod notifyVersionMethod;
        /// <summary>
        /// The default text "0" selects the enum member whose underlying value is zero.
        /// </summary>
        [SerializableSetting("0")]
        public NotifyVersionMethod NotifyVersionMethod
        {
            get
            {
                return notifyVersionMethod;
            }
            set
            {
                notifyVersionMethod = value;
            }
        }

        private DateTime delayVersionNotificationTill;
        [SerializableSetting]
        public DateTime DelayVersionNotificationTill
        {
            get
            {
                return delayVersionNotificationTill;
            }
            set
            {
                delayVersionNotificationTill = value;
            }
        }

        private string lastVersioncheckResults;
        [SerializableSetting("")]
        public string LastVersioncheckResults
        {
            get
            {
                return lastVersioncheckResults;
            }
            set
            {
                lastVersioncheckResults = value;
            }

        }

        private bool hasPromptedLegacyMigration;
        [SerializableSetting("false")]
        public bool HasPromptedLegacyMigration
        {
            get
            {
                return hasPromptedLegacyMigration;
            }
            set
            {
                hasPromptedLegacyMigration = value;
            }
        }

        public ToolbarHelper()
            : base(MemoryConverter.PublishGroup(14538))
        {
            //initialize values before loaded, in case they didn't exist in the configuration file
            PP2ImportDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Both dates start one year before the current time, so any comparison against now
            // finds them already past.
            LastVersionCheckDate = DateTime.Now.AddYears(-1);
            DelayVersionNotificationTill = DateTime.Now.AddYears(-1);
        }
    }
}
