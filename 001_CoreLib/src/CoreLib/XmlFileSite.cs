/*
 * Returns the RuntimeTypeHandle of byte via typeof, taking no input.
 */
using System;

namespace CoreLib
{
    internal sealed class XmlFileSite
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(byte).TypeHandle;
        }
    }
}
