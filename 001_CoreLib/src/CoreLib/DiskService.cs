/*
 * Builds zip archives entirely in memory and returns their bytes, writing each entry as text with
 * the fastest compression. PublishGroup makes a one-entry archive, and QuoteDrive reads its
 * arguments as alternating entry names and contents.
 */
using System.IO.Compression;
using System.IO;
using System.Linq;

namespace CoreLib
{
    public static class DiskService
    {
        public static byte[] PublishGroup(string entryName, string content)
        {
            using (var stream = new MemoryStream())
            {
                // The archive leaves the stream open and must be disposed before ToArray, because
                // disposing it is what writes the zip directory.
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                    using (var entryStream = archive.CreateEntry(entryName, CompressionLevel.Fastest).Open())
                    using (var writer = new StreamWriter(entryStream))
                    {
                        writer.Write(content);
                    }

                return stream.ToArray();
            }
        }

        public static byte[] QuoteDrive(params string[] namesAndContents)
        {
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    // Steps by two so that i indexes a name and i + 1 its content.
                    for (var i = 0; i < (int)PartitionProvider.PublishGroup(namesAndContents); i += 2)
                    {
                        using (var entryStream = archive.CreateEntry(namesAndContents[i], CompressionLevel.Fastest).Open())
                        using (var writer = new StreamWriter(entryStream))
                        {
                            // A name with no following content gets an empty entry.
                            writer.Write(i + 1 < namesAndContents.Length ? namesAndContents[i + 1] : string.Empty);
                        }
                    }
                }

                return stream.ToArray();
            }
        }
    }
}
