/*
 * Extension methods for the connection-state enum: a lookup of each value's DisplayAttribute name,
 * cached per value, and a check for whether a state counts as connected.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel.DataAnnotations;

namespace MagHubClient
{
    public static class MagHubClientConnectionStateExt
    {
        /// <summary>
        /// Shared by all callers, so every read and write happens under the lock in GetDisplayName.
        /// </summary>
        private static Dictionary<MagHubClientConnectionState, String> MagHubClientConnectionStateNames = new Dictionary<MagHubClientConnectionState, string>();

        public static String GetDisplayName(this MagHubClientConnectionState state)
        {
            lock (MagHubClientConnectionStateNames)
            {
                if (!MagHubClientConnectionStateNames.TryGetValue(state, out var value))
                {
                    var type = state.GetType();

                    // A member without a DisplayAttribute yields and caches an empty string.
                    value = type.GetTypeInfo().GetField(Enum.GetName(type, state)).GetCustomAttribute<DisplayAttribute>()?.Name ?? "";
                    MagHubClientConnectionStateNames.Add(state, value);
                }

                return value;
            }
        }

        /// <returns>Whether or not the client is connected to a MagHub</returns>
        public static Boolean IsConnected(this MagHubClientConnectionState state)
        {
            // Only the default value and AttemptingConnection count as not connected; every other
            // value returns true.
            return !(state == default(MagHubClientConnectionState) || state == MagHubClientConnectionState.AttemptingConnection);
        }
    }
}
