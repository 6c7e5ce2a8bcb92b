/*
 * Casts an object to an Action<LndStopMessage> delegate; null passes through as null, while an
 * object of any incompatible type throws InvalidCastException.
 */
using Jint.Native;

using System;
using System.Dynamic;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class VectorAttribute
    {
        internal static Action<MagHubShared.Messaging.Messages.MagnetoMessages.LndStopMessage> PublishGroup(object colorInstance)
        {
            return (Action<MagHubShared.Messaging.Messages.MagnetoMessages.LndStopMessage>)colorInstance;
        }
    }
}
