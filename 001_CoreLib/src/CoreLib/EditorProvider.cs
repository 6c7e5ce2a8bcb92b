/*
 * Casts the given object to AggregateException, passing null through and throwing
 * InvalidCastException for any other type.
 */
using ScreenResources;
using System;

namespace CoreLib
{
    internal sealed class EditorProvider
    {
        internal static System.AggregateException PublishGroup(object colorInstance)
        {
            return(AggregateException)colorInstance;
        }
    }
}
