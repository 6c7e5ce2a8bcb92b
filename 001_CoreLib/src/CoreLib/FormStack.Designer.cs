using System.Threading.Tasks.Dataflow;

namespace CoreLib
{
    internal sealed class FormStack
    {
        internal static BufferBlock<GroupLoader> colorInstance;
    }
}
