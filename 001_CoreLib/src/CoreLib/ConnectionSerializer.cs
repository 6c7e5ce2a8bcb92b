/*
 * Defines a class whose hash code is always zero and whose string form is
 * ViewTree.PublishGroup(1).
 */
using System.Diagnostics;

namespace CoreLib
{
    internal sealed class ConnectionSerializer
    {
        [DebuggerHidden]
        public ConnectionSerializer()
        {
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return 0;
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return ViewTree.PublishGroup(1);
        }
    }
}
