/*
 * Returns the length of a MagnetoSessionSyncState array as nuint, for example 3 for three
 * elements; a null array throws.
 */
using System;
using System.Numerics;
using System.Security.Cryptography;
using MagHubShared.SessionSyncState;

namespace CoreLib
{
    internal sealed class StreamResolver
    {
        internal static nuint PublishGroup(MagnetoSessionSyncState[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }
}
