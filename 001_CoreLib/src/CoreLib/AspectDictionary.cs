/*
 * Holds a time window as an end point plus a period, deriving the start (or, when given a start,
 * the end) so the three always agree. Every Set overload routes through the main Set, and Copy and
 * Equals use only end and period since start follows from them.
 */
using System;
using System.Net.NetworkInformation;
using CoreLib;
using Remoting;
using Seldevel.Common;

namespace CoreLib
{
    [ConstructClass((ConstructType)3)]
    public class AspectDictionary : ITemporalRange, IEquatable<AspectDictionary>
    {
        private TimeSpan period = TimeSpan.Zero;
        private DateTime startDatime = DateTime.MinValue;
        private DateTime endDatime = DateTime.MinValue;

        public TimeSpan Period { get { return period; } }
        public DateTime StartDatime { get { return startDatime; } }
        public DateTime EndDatime { get { return endDatime; } }

        public AspectDictionary()
        { }

        public AspectDictionary(DateTime end, TimeSpan period, bool isEnd = true)
        {
            Set(end, period, isEnd);
        }

        /// <summary>
        /// With isEnd true, end 12:00 and period 2h give start 10:00; with isEnd false the first
        /// argument is treated as the start, so 12:00 and 2h give end 14:00.
        /// </summary>
        public void Set(DateTime end, TimeSpan period, bool isEnd = true)
        {
            this.period = period;
            if (isEnd)
            {
                this.endDatime = end;
                startDatime = endDatime - period;
            }
            else
            {
                startDatime = end;
                this.endDatime = startDatime + period;
            }
        }

        /// <summary>
        /// Shifts the window to a new end, keeping the current period.
        /// </summary>
        public void Set(DateTime end)
        {
            Set(end, period, true);
        }

        /// <summary>
        /// Keeps the current end and recomputes the start.
        /// </summary>
        public void Set(TimeSpan period)
        {
            Set(endDatime, period, true);
        }

        public static AspectDictionary Copy(AspectDictionary source)
        {
            return new AspectDictionary(source.EndDatime, source.Period);
        }

        public override string ToString()
        {
            return string.Format("{0} fralo {1} ate {2}", StartDatime.ToString(ViewTree.PublishGroup(79506)), Period.ToString(), EndDatime.ToString(ViewTree.PublishGroup(79506)));
        }

        public bool Equals(AspectDictionary other)
        {
            if (DateTime.Equals(EndDatime, other.EndDatime))
                return TimeSpan.Equals(Period, other.Period);
            return false;
        }
    }
}
