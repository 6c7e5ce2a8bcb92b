/*
 * Casts an object to an Action<IHost> delegate; incompatible objects throw InvalidCastException.
 */
using System;
using System.IO.Compression;

namespace CoreLib
{
    internal sealed class StreamTree
    {
        internal static Action<Seldevel.Model.IHost> PublishGroup(object colorInstance)
        {
            return (Action<Seldevel.Model.IHost>)colorInstance;
        }
    }
}
