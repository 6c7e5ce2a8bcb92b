/*
 * Converts an object to ExceptionBundleMessageData with the as operator, so null or an object of
 * any other type yields null instead of an exception.
 */
using System.Diagnostics;

using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Utils;

using AuxProcess = System.Diagnostics.Process;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
    internal sealed class VectorService
    {
        internal static ExceptionBundleMessageData PublishGroup(object colorInstance)
        {
            return colorInstance as ExceptionBundleMessageData;
        }
    }
}
