/*
 * Three-member enum with explicit values 0, 1 and 2, not marked as flags.
 */
using Jint.Native.Object;
using Seldevel.PacketGenerator;
using MagHubShared;
using Seldevel.Settings;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    public enum ConditionDesigner
    {
        colorInstance = 0,
        nextAddress = 1,
        rootNode = 2,
    }
}
