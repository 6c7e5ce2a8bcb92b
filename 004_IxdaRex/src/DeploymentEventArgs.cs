/*
 * Returns the runtime type handle of ToolbarProvider, a compile-time constant lookup.
 */
using System;

namespace IxdaRex
{
    internal sealed class DeploymentEventArgs
    {
        internal static RuntimeTypeHandle PublishGroup() {
            return typeof(ToolbarProvider).TypeHandle;
        }
    }
}
