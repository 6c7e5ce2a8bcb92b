/*
 * Casts an object to QueueResolver directly, so an object of another type throws
 * InvalidCastException.
 */
using CoreLib;

namespace WebInterface
{
    internal sealed class AssemblySetSymbolDictionary
    {
        internal static QueueResolver PublishGroup(object value)
        {
            return (QueueResolver)value;
        }
    }
}
