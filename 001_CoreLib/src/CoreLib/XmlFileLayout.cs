/*
 * Returns a float array's length as nuint; null throws.
 */
using System;

namespace CoreLib
{
    internal sealed class XmlFileLayout
    {
        internal static nuint PublishGroup(float[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }
}
