using System;
using System.Dynamic;
using Seldevel.ExceptionManagement;
using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class XmlFileResolver
    {
        /// <summary>
        /// Length of the packet array, for example 0 for an empty array; a null array
        /// throws.
        /// </summary>
        internal static int PublishGroup(Seldevel.PacketGenerator.PacketInformation[] colorInstance)
        {
            return colorInstance.Length;
        }
    }
}
