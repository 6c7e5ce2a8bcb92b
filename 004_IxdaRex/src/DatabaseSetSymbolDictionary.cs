/*
 * Compares two PropertyInfo values with the equality operator; two nulls compare equal, and one
 * null against a property gives false.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace IxdaRex
{
    internal sealed class DatabaseSetSymbolDictionary
    {
        internal static bool PublishGroup(PropertyInfo colorInstance, PropertyInfo nextAddress) {
            return colorInstance == nextAddress;
        }
    }
}
