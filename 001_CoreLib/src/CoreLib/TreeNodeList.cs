/*
 * Resets a List<ExceptionBundle> enumerator passed by ref to its default value, which is tied to
 * no list, overwriting the caller's enumerator.
 */
using MagHubShared.Messaging.Messages.HubMessages;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CoreLib
{
    internal sealed class TreeNodeList
    {
        internal static void PublishGroup(ref List<Seldevel.ExceptionManagement.ExceptionBundle>.Enumerator colorInstance)
        {
            colorInstance = default(List<Seldevel.ExceptionManagement.ExceptionBundle>.Enumerator);
        }
    }
}
