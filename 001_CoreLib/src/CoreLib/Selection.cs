/*
 * Casts an object to an Action<BitmapProvider> delegate; incompatible objects throw
 * InvalidCastException, null stays null.
 */
using System;
using Seldevel.Model;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class Selection
    {
        internal static Action<BitmapProvider> PublishGroup(object colorInstance)
        {
            return (Action<BitmapProvider>)colorInstance;
        }
    }
}
