/*
 * Resets a TaskAwaiter<CollectorStatus> passed by ref to its default value, which references no
 * task, overwriting the caller's awaiter.
 */
using Seldevel.Model;
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
    internal sealed class Symbol
    {
        internal static void PublishGroup(ref System.Runtime.CompilerServices.TaskAwaiter<Seldevel.Controller.CollectorStatus> colorInstance)
        {
            colorInstance = default(System.Runtime.CompilerServices.TaskAwaiter<Seldevel.Controller.CollectorStatus>);
        }
    }
}
