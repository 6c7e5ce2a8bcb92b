/*
 * Returns true when two PropertyInfo values differ under PropertyInfo's != operator; two nulls
 * give false.
 */
using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class StubStack
    {
        internal static bool PublishGroup(System.Reflection.PropertyInfo colorInstance, System.Reflection.PropertyInfo nextAddress)
        {
            return colorInstance != nextAddress;
        }
    }
}
