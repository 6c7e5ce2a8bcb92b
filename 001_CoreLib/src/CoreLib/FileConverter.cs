using System;

namespace CoreLib
{
    /// <summary>
    /// Represents a delegate used to notify subscribers that an exception has occurred while processing an event from the MagHub host.
    /// </summary>
    /// <param name="exception">The exception raised.</param>
    public delegate void FileConverter(Exception exception);
}
