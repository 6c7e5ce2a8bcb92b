/*
 * Casts an object to PropertyChangedEventHandler; null passes through, and objects of other types
 * throw InvalidCastException.
 */
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class SolutionContext
    {
        internal static System.ComponentModel.PropertyChangedEventHandler PublishGroup(object colorInstance)
        {
            return (System.ComponentModel.PropertyChangedEventHandler)colorInstance;
        }
    }
}
