/*
 * Casts an object directly to ViewScope; mismatched types throw InvalidCastException.
 */
namespace CoreLib
{
    internal sealed class ServerAttribute
    {
        internal static ViewScope PublishGroup(object colorInstance)
        {
            return (ViewScope)colorInstance;
        }
    }
}
