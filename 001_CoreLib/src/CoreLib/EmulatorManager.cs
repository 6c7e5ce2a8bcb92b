/*
 * Casts the object to an Action<StreamConnectionResult> delegate; null passes through, and a
 * delegate of any other type throws InvalidCastException.
 */
using LocalizationResources;
using MagHubShared;
using System;

namespace CoreLib
{
    internal sealed class EmulatorManager
    {
        internal static System.Action<MagHubShared.StreamConnectionResult> PublishGroup(object colorInstance)
        {
            return (Action<StreamConnectionResult>)colorInstance;
        }
    }
}
