using System;
using System.IO;

namespace CoreLib
{
    /// <summary>
    /// The value forms of a PP2 file: texts, times as Unix milliseconds (UTC), and latencies as
    /// whole milliseconds in 16 bits, with the special latency values as small negative codes.
    /// </summary>
    internal static class ConditionStream
    {
        internal static class DeviceEventArgs
        {
            /// <summary>The code of DriveSet.nameAvailable, the mark of a gap between runs.</summary>
            internal const short nameAvailable = -4;
        }

        static readonly float[] specialValues = { DriveSet.avd, DriveSet.nextAddress, DriveSet.rootNode, DriveSet.nameAvailable, DriveSet.queryHandle };

        internal static void AllocateFile(BinaryWriter writer, string text) => writer.Write(text ?? string.Empty);

        internal static string NavigateControl(BinaryReader reader) => reader.ReadString();

        internal static double QuoteDrive(DateTime time) => (time.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds;

        /// <summary>
        /// A stored time back to UTC; the offset is the saving machine's and does not move it.
        /// </summary>
        internal static DateTime PublishGroup(double unixTimeMs, int timeOffset) => DateTime.UnixEpoch.AddMilliseconds(unixTimeMs);

        /// <summary>
        /// A latency to its stored form: whole milliseconds (at most short.MaxValue), or the code
        /// of a special value (-1 timeout, -2 not participating, -3 none, -4 gap, -5 ignore).
        /// </summary>
        internal static short FindXmlFile(float latency)
        {
            int special = Array.IndexOf(specialValues, latency);
            if (special >= 0)
                return (short)(-1 - special);
            if (float.IsNaN(latency) || latency < 0)
                return (short)(-1 - Array.IndexOf(specialValues, DriveSet.rootNode));
            return (short)Math.Min(latency, short.MaxValue);
        }

        /// <summary>
        /// Undoes FindXmlFile; an unknown negative code reads as a timeout.
        /// </summary>
        internal static float DisableDatabase(short stored)
        {
            if (stored >= 0)
                return stored;
            int special = -1 - stored;
            return special < specialValues.Length ? specialValues[special] : DriveSet.avd;
        }
    }
}
