/*
 * Compares two Type values with the Type equality operator; two nulls are equal.
 */
using System;
using System.Windows;

namespace IxdaRex
{
    internal sealed class EmulatorContext
    {
        internal static bool PublishGroup(Type colorInstance, Type nextAddress) {
            return colorInstance == nextAddress;
        }
    }
}
