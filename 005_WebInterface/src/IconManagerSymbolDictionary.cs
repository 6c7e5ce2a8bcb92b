/*
 * Resets a TaskAwaiter of string passed by reference to its default value, which holds no task to
 * await.
 */
using System.Runtime.CompilerServices;
using CoreLib;
using Seldevel.Model;

namespace WebInterface
{
    internal sealed class IconManagerSymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<string> value)
        {
            value = default(TaskAwaiter<string>);
        }
    }
}
