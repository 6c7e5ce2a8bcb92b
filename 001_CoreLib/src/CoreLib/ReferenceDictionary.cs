/*
 * Casts an object to an Action taking ICollectorStatusEventArgs and BitmapProvider; null stays
 * null, other types throw InvalidCastException.
 */
using System;
using System.Runtime.CompilerServices;
using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class ReferenceDictionary
    {
        internal static Action<ICollectorStatusEventArgs, BitmapProvider> PublishGroup(object colorInstance)
        {
            return (Action<ICollectorStatusEventArgs, BitmapProvider>)colorInstance;
        }
    }
}
