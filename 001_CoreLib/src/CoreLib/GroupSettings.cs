using Seldevel.Persistence;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers of changes made to a
    /// <see cref="SessionPersistence"/> instance (e.g. hop report status).
    /// </summary>
    /// <param name="args">A concrete implementation of the <see cref="ISessionPersistenceUpdateArgs"/> interface.</param>
    public delegate void GroupSettings(ISessionPersistenceUpdateArgs args);
}
