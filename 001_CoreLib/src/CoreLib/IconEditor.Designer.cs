using System.IO.Compression;

namespace CoreLib
{
    internal sealed class IconEditor
    {
        internal static DeflateStream colorInstance;
    }
}
