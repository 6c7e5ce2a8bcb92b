/*
 * Resets a TaskAwaiter for a PacketInformation task, passed by ref, to its default value holding
 * no task reference.
 */
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class StoreService
    {
        internal static void PublishGroup(ref System.Runtime.CompilerServices.TaskAwaiter<Seldevel.PacketGenerator.PacketInformation> colorInstance)
        {
            colorInstance = default(System.Runtime.CompilerServices.TaskAwaiter<Seldevel.PacketGenerator.PacketInformation>);
        }
    }
}
