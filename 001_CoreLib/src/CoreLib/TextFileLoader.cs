/*
 * Returns the number of elements in a RouteMessageData array as nuint, for example 0 for an empty
 * array; null throws.
 */
using System;
using System.Runtime.CompilerServices;

using Seldevel.Utils;
using MagHubShared;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
    internal sealed class TextFileLoader
    {
        internal static nuint PublishGroup(RouteMessageData[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }
}
