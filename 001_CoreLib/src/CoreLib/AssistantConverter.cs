/*
 * Client-side remotable proxy for a server exception event. Adding or removing a handler is
 * forwarded to the base class's event subscription, keyed by the string from
 * ViewTree.PublishGroup(66534). Both accessors use that same key.
 */
using Remoting;
using System;

namespace CoreLib
{
    [ConstructClass(ConstructType.Client)]
    public class AssistantConverter : Remotable, Seldevel.ExceptionManagement.IBoundaryExceptionService
    {
        public AssistantConverter(String objectName, IClientTransport transport) : base(objectName, transport) { }

        /// <summary>
        /// Initiated by the server. The function exists in the client.
        /// </summary>
        public event DeploymentFactory StrandedServerException
        {
            add
            {
                base.SubscribeEvent(value, ViewTree.PublishGroup(66534));
            }
            remove
            {
                base.UnsubscribeEvent(value, ViewTree.PublishGroup(66534));
            }
        }
    }
}
