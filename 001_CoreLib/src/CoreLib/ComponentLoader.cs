/*
 * Holds one host's exported sample series: identity strings, the sample position where the series
 * starts, a latency list with a matching fraction list, and a count of stored samples. ProcessType
 * creates one per distinct host occurrence, appends to both lists as traces are processed, and
 * writes SampleCount entries of each list. SampleCount is kept by callers and by PublishGroup
 * rather than derived from the lists, so it has to be raised with every latency append.
 */
using System.Collections.Generic;
using System.Net;

namespace CoreLib
{
    public class ComponentLoader
    {
        private string uniqueId;

        private int hostId;

        private int sampleCount;

        private int startOffset;

        private List<short> latencies;

        private List<short> latencyFractions;

        private string ipAddress = string.Empty;

        private string hostName = string.Empty;

        public ComponentLoader ()
        {
        }

        public string IPAddress {
            get {
                return ipAddress;
            }
            set {
                ipAddress = value;
            }
        }

        public string HostName {
            get {
                return hostName;
            }
            set {
                hostName = value;
            }
        }

        public string UniqueID {
            get {
                return uniqueId;
            }
            set {
                uniqueId = value;
            }
        }

        public int HostID {
            get {
                return hostId;
            }
            set {
                hostId = value;
            }
        }

        public int SampleCount {
            get {
                return sampleCount;
            }
            set {
                sampleCount = value;
            }
        }

        public int StartOffset {
            get {
                return startOffset;
            }
            set {
                startOffset = value;
            }
        }

        public List<short> Latencies {
            get {
                return latencies;
            }
            set {
                latencies = value;
            }
        }

        public List<short> LatencyFractions {
            get {
                return latencyFractions;
            }
            set {
                latencyFractions = value;
            }
        }

        /// <summary>
        /// Pads Latencies with fillValue until StartOffset plus the list length reaches
        /// sampleTotal, counting each pad in SampleCount. For example, StartOffset 2 with 3
        /// latencies and sampleTotal 7 adds two values. Nothing is added when the total is already
        /// reached, and LatencyFractions is left for the caller to pad.
        /// </summary>
        public void PublishGroup(int sampleTotal, short fillValue) {
	        while ((Latencies.Count + StartOffset) < sampleTotal) {
		        Latencies.Add (fillValue);
		        SampleCount++;
	        }
        }

    }
}
