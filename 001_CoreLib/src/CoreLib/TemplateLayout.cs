/*
 * Resets a TaskAwaiter<SsdpDevice> passed by ref to its default value, which holds no task,
 * overwriting the caller's awaiter.
 */
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using Seldevel.ExceptionManagement;
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class TemplateLayout
    {
        internal static void PublishGroup(ref TaskAwaiter<SsdpRadar.SsdpDevice> colorInstance)
        {
            colorInstance = default(TaskAwaiter<SsdpRadar.SsdpDevice>);
        }
    }
}
