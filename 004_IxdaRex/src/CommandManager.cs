/*
 * Casts an object to string; null passes through, and any non-string throws InvalidCastException.
 */
using IxdaRex.WPF;

namespace IxdaRex
{
    internal sealed class CommandManager
    {
        internal static string PublishGroup(object colorInstance)
        {
            return (string)colorInstance;
        }
    }
}
