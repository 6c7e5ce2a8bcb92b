using System;

namespace CoreLib
{
    internal sealed class NodeFactory
    {
        /// <summary>
        /// Direct cast of a combined or reduced delegate to EventHandler&lt;MenuToken&gt;; null stays null.
        /// </summary>
        internal static EventHandler<MenuToken> PublishGroup(System.Delegate colorInstance) => (EventHandler<MenuToken>)colorInstance;
    }
}
