/*
 * Resets the caller's awaiter for a task yielding a string-to-string lookup to its default, so it
 * no longer refers to that task.
 */
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using AngleSharp.Dom;

namespace CoreLib
{
  sealed class DiskDesigner
  {
    internal static void PublishGroup(ref TaskAwaiter<ILookup<string, string>> colorInstance) => colorInstance = default;
  }
}
