using System;
using CoreLib.Win32;

namespace IxdaRex
{
    internal sealed class DeploymentEventArgs
    {
        internal static RuntimeTypeHandle PublishGroup() {
            // Runtime handle of ToolbarProvider, obtained without creating an instance.
            return typeof(ToolbarProvider).TypeHandle;
        }
    }
}
