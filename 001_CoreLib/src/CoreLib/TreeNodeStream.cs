/*
 * Casts an object to EventHandler<ProcessEditor>; null yields null, and an object of an
 * incompatible type throws InvalidCastException.
 */
using System;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class TreeNodeStream
    {
        internal static EventHandler<ProcessEditor> PublishGroup(Object colorInstance)
        {
            return (EventHandler<ProcessEditor>)colorInstance;
        }
    }
}
