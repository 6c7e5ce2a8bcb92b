/*
 * Resets a TaskAwaiter<bool> passed by ref to its default value, which holds no task.
 */
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class ViewSet
    {
        internal static void PublishGroup(ref System.Runtime.CompilerServices.TaskAwaiter<bool> colorInstance)
        {
            colorInstance = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
        }
    }
}
