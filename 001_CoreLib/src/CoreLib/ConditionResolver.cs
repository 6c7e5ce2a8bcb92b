/*
 * Resets the caller's SessionPersistenceMode task awaiter to its default through the reference.
 */
using System.Runtime.CompilerServices;
using Seldevel.Persistence;

namespace CoreLib
{
  sealed class ConditionResolver
  {
    internal static void PublishGroup(ref TaskAwaiter<SessionPersistenceMode> colorInstance) => colorInstance = default;
  }
}
