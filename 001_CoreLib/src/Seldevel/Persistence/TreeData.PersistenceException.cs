using System;

namespace Seldevel.Persistence
{
    /// <summary>
    /// Thrown when a session is already in use.
    /// </summary>
    public class SessionAlreadyInUseException : Exception
    {
        public SessionAlreadyInUseException()
        {
        }

        public SessionAlreadyInUseException(string message)
            : base(message)
        {
        }

        public SessionAlreadyInUseException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    public class PersistenceNotInitializedException : Exception
    {
        /// <summary>
        /// When no operation name is given a default text is used, so the message is never built
        /// from null.
        /// </summary>
        public PersistenceNotInitializedException(string operation = null)
            : base(CoreLib.BookmarkType.PublishGroup(operation ?? CoreLib.ViewTree.PublishGroup(11726), CoreLib.ViewTree.PublishGroup(11897)))
        {
        }
    }
}
