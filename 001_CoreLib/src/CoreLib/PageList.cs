/*
 * NGraphics image that can toggle interlacing and write itself to a Stream.
 */
using NGraphics;
using System.IO;

namespace CoreLib
{
    public interface PageList : IImage
    {
        void EnableInterlacing(bool enable);
        void Save(Stream target);
    }
}
