/*
 * Plain data holder grouping a DirectoryType list with the fields xr and xs.
 */
using System;
using System.Collections.Generic;

namespace CoreLib
{
    public class PartitionType
    {
        /// <summary>
        /// Starts empty rather than null, so it can be added to at once.
        /// </summary>
        public List<DirectoryType> colorInstance = new List<DirectoryType>();
        public Int32 xr = -1;
        public String xs = String.Empty;
    }
}
