/*
 * Returns the runtime type handle of the docking DocumentWindow type, fixed at compile time
 * through typeof.
 */
using System;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class ConnectionOptionsSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup() {
            return typeof(ActiproSoftware.Windows.Controls.Docking.DocumentWindow).TypeHandle;
        }
    }
}
