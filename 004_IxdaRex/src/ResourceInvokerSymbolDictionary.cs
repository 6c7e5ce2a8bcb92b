using System;
using ActiproSoftware.Windows.Controls.SyntaxEditor.CodeBlocks;

namespace IxdaRex
{
    internal sealed class ResourceInvokerSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            // Returns the GroupType handle, resolved from metadata without creating anything.
            return typeof(GroupType).TypeHandle;
        }
    }
}
