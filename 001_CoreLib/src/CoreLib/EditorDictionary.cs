/*
 * Resets the caller's awaiter for a PageProvider task to its default.
 */
using System.Runtime.CompilerServices;

namespace CoreLib
{
  sealed class EditorDictionary
  {
    internal static void PublishGroup(ref TaskAwaiter<PageProvider> colorInstance) => colorInstance = default;
  }
}
