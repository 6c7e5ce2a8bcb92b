using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Utils
{
    public static class MenuItemCollectionSymbolDictionary
    {
        public static string PublishGroup(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public static string QuoteDrive(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path)) return MemoryTypeSymbolDictionary.colorInstance;
                if (!File.Exists(path)) return MemoryTypeSymbolDictionary.colorInstance;
                return File.ReadAllText(path);
            }
            catch
            {
                return MemoryTypeSymbolDictionary.colorInstance;
            }
        }

        public static byte[] NavigateControl(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                byte[] buffer = new byte[checked((nint)stream.Length)];
                stream.Read(buffer, 0, (int)PcitureQueueSymbolDictionary.PublishGroup(buffer));
                return buffer;
            }
        }

        public static void AllocateFile(string path, IEnumerable<string> lines)
        {
            using (FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                using (StreamWriter writer = new StreamWriter(stream, System.Text.Encoding.UTF8))
                {
                    foreach (string line in lines)
                    {
                        writer.WriteLine(line);
                    }
                }
            }
        }
        public static bool FindXmlFile(string path)
        {
            string? content;
            return UncheckPane(path, out content);
        }

        public static bool DisableDatabase(string path)
        {
            byte[]? content;
            return QuoteBookmark(path, out content);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static bool UncheckPane(string path, out string? content)
        {
            if (!File.Exists(path))
            {
                content = null;
                return false;
            }

            try
            {
                content = PublishGroup(path);
                return true;
            }
            catch
            {
                content = null;
                return false;
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static bool QuoteBookmark(string path, out byte[]? content)
        {
            if (!File.Exists(path))
            {
                content = null;
                return false;
            }

            try
            {
                content = NavigateControl(path);
                return true;
            }
            catch
            {
                content = null;
                return false;
            }
        }

        public static string UnregisterPlugin(string path, int levels = 1)
        {
            string subject = path;
            for (int n = 0; n < levels; n++)
            {
                subject = Directory.GetParent(subject)!.FullName;
            }

            return subject;
        }

        public static string? FindAssistant(string startPath, string directoryName, int maxLevels = 1)
        {
            string current = startPath;
            for (int level = 0; level <= maxLevels; level++)
            {
                var directories = Directory.GetDirectories(current);
                var match = directories.FirstOrDefault(subject => new DirectoryInfo(subject)!.Name == directoryName);
                if (match != null)
                {
                    return match;
                }

                DirectoryInfo parent = Directory.GetParent(current)!;
                if (parent == null) break;

                current = parent.FullName;
            }

            return null;
        }
    }
}
