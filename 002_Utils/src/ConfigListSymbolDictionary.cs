/*
 * Tests two native-sized integers for equality, since IntPtr and nint are the same type.
 */
using System;

namespace Utils
{
    internal sealed class ConfigListSymbolDictionary
    {
        internal static bool PublishGroup(IntPtr left, nint right)
        {
            return left == right;
        }
    }
}
