/*
 * Converts an object to SetSettingsMessage with as, yielding null for null or any other type.
 */
using Seldevel.Utils;
using MagHubShared.Messaging.Messages.MagnetoMessages;

namespace CoreLib
{
    internal sealed class TextFileList
    {
        internal static SetSettingsMessage PublishGroup(object colorInstance)
        {
            return colorInstance as SetSettingsMessage;
        }
    }
}
