using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Utils
{
    class DiskInfoSymbolDictionary
    {
        internal static readonly byte[] colorInstance;
        static DiskInfoSymbolDictionary()
        {
            if (colorInstance == null)
            {
                string resourceName = "VXRpbHMk";
                byte[] nameBytes = Convert.FromBase64String(resourceName);
                resourceName = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                Stream? resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                colorInstance = ControlConverterSymbolDictionary.AllocateFile(97L, resource!);
            }
        }
        internal static string PublishGroup(int offset)
        {
            int length = 0;
            if ((colorInstance[offset] & 0x80) == 0)
            {
                length = colorInstance[offset];
                offset++;
            }
            else if ((colorInstance[offset] & 0x40) == 0)
            {
                length = ((colorInstance[offset] & ~0x80) << 8);
                length |= colorInstance[offset + 1];
                offset += 2;
            }
            else
            {
                length = ((colorInstance[offset] & ~0xC0) << 24);
                length |= (colorInstance[offset + 1] << 16);
                length |= (colorInstance[offset + 2] << 8);
                length |= colorInstance[offset + 3];
                offset += 4;
            }
            if (length < 1) return string.Empty;
            string value = Encoding.Unicode.GetString(colorInstance, offset, length);
            return string.Intern(value);
        }
    }
}
