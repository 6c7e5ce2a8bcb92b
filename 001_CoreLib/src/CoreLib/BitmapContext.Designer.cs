using System.Text;

namespace CoreLib
{
    internal sealed class BitmapContext
    {
        internal static EncodingInfo[] colorInstance;
    }
}
