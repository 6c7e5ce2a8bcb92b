/*
 * Tells whether two Type values are equal, which is also true when both are null.
 */
using System;

namespace CoreLib
{
    internal sealed class EmulatorStack
    {
        internal static bool PublishGroup(Type colorInstance, Type nextAddress)
        {
            return colorInstance == nextAddress;
        }
    }
}
