/*
 * Converts an object to ConnectionSerializer with as, returning null on mismatch.
 */
using System.Xml.Serialization;

namespace CoreLib
{
    internal sealed class TextFileType
    {
        internal static ConnectionSerializer PublishGroup(object colorInstance)
        {
            return colorInstance as ConnectionSerializer;
        }
    }
}
