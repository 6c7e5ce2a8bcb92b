using System;

namespace CoreLib
{
    internal sealed class PcitureFactory
    {
        /// <summary>
        /// True when the two addresses differ; a null address differs from any other.
        /// </summary>
        internal static bool PublishGroup(Uri colorInstance, Uri nextAddress) => colorInstance != nextAddress;
    }
}
