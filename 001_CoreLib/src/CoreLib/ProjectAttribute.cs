/*
 * Converts an object to PauseMessage with the as operator, so null or any other type yields null
 * without throwing.
 */
using Jint.Native;

using MagHubShared.Messaging.Messages.MagnetoMessages;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class ProjectAttribute
    {
        internal static PauseMessage PublishGroup(object colorInstance)
        {
            return colorInstance as PauseMessage;
        }
    }
}
