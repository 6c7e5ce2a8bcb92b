/*
 * Holds a BookmarkEventArgs target and the SummaryChangeType applied to it, through plain get/set
 * properties with no validation or change notification.
 */
using Seldevel.Model;

namespace CoreLib
{
    public class NetworkFactory
    {
        private BookmarkEventArgs target;
        private SummaryChangeType change;

        public NetworkFactory()
        {
        }

        public BookmarkEventArgs TargetItem
        {
            get { return target; }
            set { target = value; }
        }

        public SummaryChangeType Change
        {
            get { return change; }
            set { change = value; }
        }
    }
}
