/*
 * Gathers latency samples per host ID into ImageInfo slots, then maps them onto a route's hosts as
 * arrays of average latency, sent counts and lost counts. QuoteDrive feeds in samples,
 * NavigateControl reads the results out, and AllocateFile resets every slot but keeps it in the
 * dictionary.
 */
using System.Collections.Generic;
using System.Linq;

namespace CoreLib
{
    public class PageSet
    {
        readonly Dictionary<int, ImageInfo> slots = new Dictionary<int, ImageInfo>();


        private void AddSample(int hostId, float latency)
        {
            ImageInfo slot;
            if (!this.slots.TryGetValue(hostId, out slot))
            {
                slot = new ImageInfo();
                this.slots[hostId] = slot;
            }

            // When the FindXmlFile test is false, the value counts as a latency. Otherwise it adds
            // to the lost count if either of the other two tests passes. A value that passes none
            // of the three tests is not counted at all.
            if (!DriveSet.FindXmlFile(latency))
            {
                slot.sampleCount++;
                slot.latencySum += latency;
            }
            else if (DriveSet.QuoteDrive(latency))
            {
                slot.lostCount++;
            }
            else if (DriveSet.UncheckPane(latency))
            {
                slot.lostCount++;
            }
        }

        internal void QuoteDrive(ProcessEditor sample)
        {
            foreach (var entry in sample.HostLatencies)
            {
                // Negative latencies and keys of zero or below are skipped. The key indexes the
                // sample's host table and is turned into a HostID.
                if (entry.Value < 0) continue;
                if (entry.Key <= 0) continue;

                this.AddSample(sample.PublishGroup.Hosts[entry.Key].HostID, entry.Value);
            }
        }

        /// <summary>
        /// Fills one entry per route host, in enumeration order. Example: a slot with a sum of 30
        /// over 3 samples gives latency 10 and sent 1. A slot with only losses gives lost 1 and
        /// DriveSet.avd. A host with no slot gives DriveSet.nextAddress and lost 1.
        /// </summary>
        internal (float[] rtts, short[] sent, short[] lost) NavigateControl(ActivityConverter route)
        {
            var Size = route.Hosts.Count();
            var HostLatencies = AddinInvoker.PublishGroup(Size);
            var SentCount = AspectList.PublishGroup(Size);
            var LostCount = AspectList.PublishGroup(Size);

            int index = 0;
            foreach (var host in route.Hosts)
            {
                ImageInfo slot;
                if (this.slots.TryGetValue(host.Value.HostID, out slot))
                {
                    if (slot.sampleCount == 0 && slot.lostCount == 0)
                    {
                        HostLatencies[index] = DriveSet.nextAddress;
                    }
                    else if (slot.sampleCount == 0)
                    {
                        LostCount[index]++;
                        HostLatencies[index] = DriveSet.avd;
                    }
                    else
                    {
                        SentCount[index]++;
                        HostLatencies[index] = (float)slot.latencySum / slot.sampleCount;
                    }
                }
                else
                {
                    HostLatencies[index] = DriveSet.nextAddress;
                    LostCount[index]++;
                }
                index++;
            }

            return (HostLatencies, SentCount, LostCount);
        }


        /// <summary>
        /// After this, a slot with no new samples reports DriveSet.nextAddress with no counts,
        /// instead of being treated as a missing host.
        /// </summary>
        internal void AllocateFile()
        {
            foreach (var slot in slots.Values)
            {
                slot.PublishGroup();
            }
        }
    }

    public class ImageInfo
    {
        internal bool cleared;
        internal int sampleCount;
        internal float latencySum;
        internal int lostCount;

        /// <summary>
        /// Zeroes the totals and sets cleared to true.
        /// </summary>
        internal void PublishGroup()
        {
            this.cleared = true;
            this.sampleCount = 0;
            this.latencySum = 0;
            this.lostCount = 0;
        }
    }
}
