/*
 * Casts an object directly to FileConverter, throwing InvalidCastException for an object of
 * another type.
 */
using System.IO.Compression;
using Seldevel.Model;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class RegistryEditor
    {
        internal static FileConverter PublishGroup(object colorInstance)
        {
            return (FileConverter)colorInstance;
        }
    }
}
