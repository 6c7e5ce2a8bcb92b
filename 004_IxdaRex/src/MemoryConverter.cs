using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace IxdaRex;

class MemoryConverter
{
    internal static readonly byte[] colorInstance;

    /// <summary>
    /// Loads the whole string table once per AppDomain, before any lookup.
    /// </summary>
    static MemoryConverter()
    {
        if (colorInstance == null)
        {
            string s = "UGluZ1Bsb3R0ZXIk";
            byte[] bytes = Convert.FromBase64String(s);
            s = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(s);
            colorInstance = ContextStream.AllocateFile(97L, stream);
        }
    }

    /// <summary>
    /// A high bit of 0 means a 1-byte length (0–127). 10 means 14 bits over 2 bytes, 11 means 30
    /// bits over 4 bytes. Example: 0x81 0x2C gives 300 bytes, which is 150 UTF-16 characters.
    /// </summary>
    internal static string PublishGroup(int offset)
    {
        int length = 0;
        if ((MemoryConverter.colorInstance[offset] & 0x80) == 0)
        {
            length = MemoryConverter.colorInstance[offset];
            offset++;
        }
        else if ((MemoryConverter.colorInstance[offset] & 0x40) == 0)
        {
            length = (MemoryConverter.colorInstance[offset] & -129) << 8;
            length |= MemoryConverter.colorInstance[offset + 1];
            offset += 2;
        }
        else
        {
            length = (MemoryConverter.colorInstance[offset] & -193) << 24;
            length |= MemoryConverter.colorInstance[offset + 1] << 16;
            length |= MemoryConverter.colorInstance[offset + 2] << 8;
            length |= MemoryConverter.colorInstance[offset + 3];
            offset += 4;
        }

        // A zero length returns empty text without reading past the prefix.
        if (length < 1)
        {
            return string.Empty;
        }

        string value = Encoding.Unicode.GetString(MemoryConverter.colorInstance, offset, length);
        // Interning makes repeated lookups of one offset share a single instance.
        return string.Intern(value);
    }
}
