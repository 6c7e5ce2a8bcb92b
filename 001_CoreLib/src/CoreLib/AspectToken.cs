/*
 * Flags enum whose members 1 and 2 can combine into 3; member 0 has no bits set.
 */
using System;
using Seldevel.PacketGenerator;

using Seldevel.Settings;
using Seldevel.ExceptionManagement;
using Seldevel.Model;

namespace CoreLib
{
    [Flags]
    public enum AspectToken
    {
        colorInstance = 0,
        nextAddress = 1,
        rootNode = 2,
    }
}
