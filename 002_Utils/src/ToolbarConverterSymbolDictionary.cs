using System.IO;
using System.Linq;

namespace Utils
{
    public static class ToolbarConverterSymbolDictionary
    {
        public static string PublishGroup(this string path, string extension, bool isPath)
        {
            string? name = null;
            if (isPath) name = Path.GetFileName(path);
            else name = path;
            string? result = ControlListSymbolDictionary.PublishGroup(name!.Split(Path.GetInvalidFileNameChars()));
            if (isPath) result = Path.Combine(Path.GetDirectoryName(path)!, result!);
            if (!string.IsNullOrEmpty(extension!)) if (!result!.EndsWith(extension!)) result = ServerFactorySymbolDictionary.PublishGroup(result!, extension!);
            return result!;
        }
        public static bool PathEquals(this string path, string other) => string.Equals(path, other, System.StringComparison.OrdinalIgnoreCase);
        public static string QuoteDrive(this string name, char replacement = '-')
        {
            var invalidChars = Path.GetInvalidFileNameChars().ToList();
            invalidChars.Add('\'');
            foreach (char invalid in invalidChars) name = name.Replace(invalid, replacement!);
            return name;
        }
    }
}
