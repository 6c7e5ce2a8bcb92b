/*
 * Returns the byte array's length as an unsigned native integer.
 */
namespace Utils
{
    internal sealed class PcitureQueueSymbolDictionary
    {
        internal static nuint PublishGroup(byte[] bytes)
        {
            return (nuint) bytes.Length;
        }
    }
}
