using System.Collections.Generic;

namespace CoreLib
{
    /// <summary>
    /// Represents a delegate used to notify subscribers that a session was just created (a new collector 3D path is now featured
    /// in the interface).
    /// </summary>
    /// <param name="sessionIDs">A <see cref="List{String}"/> of instance IDs.</param>
    public delegate void PaneConverter(List<string> sessionIDs);
}
