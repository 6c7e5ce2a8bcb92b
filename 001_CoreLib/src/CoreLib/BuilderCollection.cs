/*
 * Resets the caller's configured awaiter for a task-producing task to its default value.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace CoreLib
{
  sealed class BuilderCollection
  {
    internal static void PublishGroup(ref ConfiguredTaskAwaitable<Task>.ConfiguredTaskAwaiter colorInstance) =>
      colorInstance = default;
  }
}
