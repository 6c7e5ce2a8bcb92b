using System;

namespace CoreLib
{
    internal sealed class PcitureCollection
    {
        /// <summary>
        /// Direct cast of a combined or reduced delegate to Action; null stays null.
        /// </summary>
        internal static Action PublishGroup(System.Delegate colorInstance) => (Action)colorInstance;
    }
}
