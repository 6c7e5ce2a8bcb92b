using System;
using System.Dynamic;
using Seldevel.ExceptionManagement;
using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class XmlFileResolver
    {
        /// <summary>
        /// Length of the packet array as nuint, for example 0 for an empty array; a null array
        /// throws.
        /// </summary>
        internal static nuint PublishGroup(Seldevel.PacketGenerator.PacketInformation[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }
}
