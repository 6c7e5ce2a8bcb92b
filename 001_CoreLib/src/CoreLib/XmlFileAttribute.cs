/*
 * Concatenates four strings left to right, for example "a", "b", "c", "d" gives "abcd"; a null
 * argument contributes nothing.
 */
using Jint.Native;

using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class XmlFileAttribute
    {
        internal static string PublishGroup(string colorInstance, string nextAddress, string rootNode, string nameAvailable)
        {
            return colorInstance + nextAddress + rootNode + nameAvailable;
        }
    }
}
