/*
 * Returns the RuntimeTypeHandle for decimal via typeof; it takes no input and reads no state.
 */
using MagHubShared.Messaging.Messages.SentinelMessages;
using System;
using Seldevel.ExceptionManagement;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class Toolbar
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(decimal).TypeHandle;
        }
    }
}
