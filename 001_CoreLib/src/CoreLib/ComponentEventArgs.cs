/*
 * Holds one exported log entry: its comment text, the sample index it attaches to, and a host
 * number that defaults to -1.
 */
using System;

namespace CoreLib
{
    public class ComponentEventArgs
    {
        public ComponentEventArgs()
        {
            Comment = string.Empty;
            SampleNum = 0;
            HostNum = -1;
        }

        public string Comment { get; set; }
        public Int32 SampleNum { get; set; }
        public Int32 HostNum { get; set; }

    }
}
