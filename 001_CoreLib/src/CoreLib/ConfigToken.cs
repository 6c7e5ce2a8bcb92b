using Seldevel.Controller;

namespace CoreLib
{
    /// <summary>
    /// Represents a delegate used to notify subscribers that the collection persistence mode (active or passive) has changed.
    /// </summary>
    /// <param name="args">A concrete implementation of the <see cref="ISessionPersistenceModeChangedEventArgs"/> interface.</param>
    public delegate void ConfigToken(ISessionPersistenceModeChangedEventArgs args);
}
