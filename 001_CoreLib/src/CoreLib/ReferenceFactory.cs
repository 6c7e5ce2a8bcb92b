/*
 * Casts an object directly to SolutionStack; incompatible objects throw InvalidCastException.
 */
using ScreenResources;

namespace CoreLib
{
    internal sealed class ReferenceFactory
    {
        internal static SolutionStack PublishGroup(object colorInstance)
        {
            return (SolutionStack)colorInstance;
        }
    }
}
