/*
 * Holds one process-wide SendEmail instance in a static slot that starts null.
 */
using Seldevel.Alerts.Actions;

namespace CoreLib;

internal sealed class QueueTable
{
    internal static SendEmail colorInstance;
}
