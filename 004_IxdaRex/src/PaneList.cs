/*
 * Computes the 32-bit FNV-1a hash of a string, one UTF-16 char at a time. A null string gives 0,
 * and an empty string gives the offset basis 2166136261.
 */
namespace IxdaRex
{
    internal sealed class PaneList
    {
        internal static uint PublishGroup(string value)
        {
            uint hash = default(uint);
            if (value != null)
            {
                hash = 2166136261u;
                for (int index = 0; index < value.Length; index++)
                {
                    // The product wraps modulo 2^32 unless the code is compiled as checked.
                    hash = (value[index] ^ hash) * 16777619u;
                }
            }
            return hash;
        }
    }
}
