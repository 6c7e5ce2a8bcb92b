/*
 * Returns the number of fields in the array as an unsigned native integer.
 */
using System.Reflection;

namespace Utils
{
    internal sealed class ControlLoaderSymbolDictionary
    {
        internal static nuint PublishGroup(FieldInfo[] fields)
        {
            return (nuint) fields.Length;
        }
    }
}
