using System;

namespace IxdaRex.WPF.Helpers {
    /// <summary>
    /// The field order matches the Win32 RECT layout used inside WINDOWPLACEMENT.
    /// </summary>
    [Serializable]
    public struct RECT {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(int left, int top, int right, int bottom) {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    /// <summary>
    /// The field order matches the Win32 POINT layout.
    /// </summary>
    [Serializable]
    public struct POINT {
        public int X;
        public int Y;

        public POINT(int x, int y) {
            X = x;
            Y = y;
        }
    }
}
