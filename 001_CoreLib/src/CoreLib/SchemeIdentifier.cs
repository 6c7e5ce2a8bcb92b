/*
 * Keeps a static Dataflow BufferBlock that queues SsdpDevice items in FIFO order, plus an
 * AssemblySettings slot.
 */
using System.Threading.Tasks.Dataflow;
using SsdpRadar;

namespace CoreLib;

internal sealed class ToolbarSite
{
    internal static BufferBlock<SsdpDevice> colorInstance;
}

internal sealed class ToolbarStack
{
    internal static AssemblySettings colorInstance;
}
