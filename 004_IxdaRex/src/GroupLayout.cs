/*
 * Reports whether two Type values differ; two nulls count as equal.
 */
using System;

namespace IxdaRex
{
    internal sealed class GroupLayout
    {
        internal static bool PublishGroup(Type colorInstance, Type nextAddress) {
            return colorInstance != nextAddress;
        }
    }
}
