/*
 * Converts an object to FileNotFoundException with as; other exceptions, including other
 * IOExceptions, yield null.
 */
using System.IO;
using Seldevel.PacketGenerator;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class StubToken
    {
        internal static FileNotFoundException PublishGroup(object colorInstance)
        {
            return colorInstance as FileNotFoundException;
        }
    }
}
