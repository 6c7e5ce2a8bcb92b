/*
 * Holds one share record with value equality over target, time and URL, a text form that includes
 * a time display relative to now, and a culture-formatted local date and time.
 */
using System;
using CoreLib;
using Seldevel.Utils;

namespace Seldevel.Share {
    public class ShareEntry {
        public ShareEntry() {
        }

        public string Target { get; set; }
        public DateTime ShareTime { get; set; }
        public string URL { get; set; }
        /// <summary>
        /// Includes TimeSpanToDisplay of RegistryQueue applied to the current time and ShareTime,
        /// so the text changes as time passes.
        /// </summary>
        public override string ToString() {
            return XmlFileAttribute.PublishGroup(Target, ViewTree.PublishGroup(7633), TimeSpanParser.TimeSpanToDisplay(RegistryQueue.PublishGroup(DateTime.Now, this.ShareTime), true), ViewTree.PublishGroup(7652));
        }

        public override bool Equals(object obj) {
            // Returns false when IconFactory yields null for obj; otherwise all three properties
            // are compared.
            if (IconFactory.PublishGroup(obj) != null && obj != null) {
                ShareEntry shareEntry = IconFactory.PublishGroup(obj);
                return PathCollection.PublishGroup(shareEntry.Target, Target) && MethodEditor.PublishGroup(shareEntry.ShareTime, this.ShareTime) && PathCollection.PublishGroup(shareEntry.URL, URL);
            }

            return false;
        }

        /// <summary>
        /// Hashes a string built from the same three fields that Equals compares.
        /// </summary>
        public override int GetHashCode() {
            return string.Format(ViewTree.PublishGroup(7663), Target, ShareTime, URL).GetHashCode();
        }

        /// <summary>
        /// ToLocalTime treats an unspecified-kind ShareTime as UTC; the result uses the current
        /// thread culture's short date and time patterns.
        /// </summary>
        public string DisplayDate {
            get {
                System.Globalization.CultureInfo currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                DateTime dateTime = ShareTime.ToLocalTime();
                return ProcessInfo.PublishGroup(dateTime.ToString(currentCulture.DateTimeFormat.ShortDatePattern), ViewTree.PublishGroup(1743), dateTime.ToString(currentCulture.DateTimeFormat.ShortTimePattern));
            }
        }
    }
}
