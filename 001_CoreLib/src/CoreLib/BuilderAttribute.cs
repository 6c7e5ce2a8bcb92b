using System.Collections.Generic;

namespace CoreLib
{
    /// <summary>
    /// The aggregation cursors of a session's files.
    /// </summary>
    public class BuilderAttribute : List<DiskSerializer>
    {
    }
}
