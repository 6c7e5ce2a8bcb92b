using System;

namespace CoreLib
{
    internal sealed class AddinQueue
    {
        internal static Tuple<ServerProvider, CommandDictionary.AssistantFactory> colorInstance;
    }
}
