/*
 * Managed copy of the Win32 WINDOWPLACEMENT structure; Serializable lets it be stored.
 */
using System;

namespace IxdaRex.WPF.Helpers
{
    [Serializable]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// Win32 expects this to hold the structure's size in bytes.
        /// </summary>
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }
}
