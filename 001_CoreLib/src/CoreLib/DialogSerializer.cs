/*
 * Resets the caller's awaiter for an AssemblyLoader task to its default, so it no longer refers to
 * any task.
 */
using Seldevel.ScriptedDOMPage;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace CoreLib
{
  sealed class DialogSerializer
  {
    internal static void PublishGroup(ref TaskAwaiter<AssemblyLoader> colorInstance) => colorInstance = default;
  }
}
