using System;

namespace Seldevel.Persistence
{
    /// <summary>The squad is locked for editing by another operation.</summary>
    public class SquadEditLockException : Exception
    {
        public SquadEditLockException(string message) : base(message) { }
    }
}
