/*
 * Reads files compiled into the entry assembly's resources. ResourceFiles loads and sorts the
 * resource key list on first use. GetStreamFromResource normalizes a path, checks it against that
 * list and opens it through Application.GetResourceStream. The byte and string readers build on
 * it, and on a missing path each one either throws or returns null, depending on the flag.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;

namespace IxdaRex.WPF;

public static class EmbeddedHelper {
    static string[]? _resourceFiles;
    /// <summary>
    /// Filled on first access and returned as the same array afterwards.
    /// </summary>
    static string[] ResourceFiles {
        get {
            //lazy-load resource file list
            if (_resourceFiles != null) {
                return _resourceFiles;
            }


            // read compiled resources, including .g.resources
            var entry = Assembly.GetEntryAssembly()!;
            var resourceName = string.Concat(entry.GetName().Name, MemoryConverter.PublishGroup(12549));
            using var stream = entry.GetManifestResourceStream(resourceName)!;
            using var reader = new ResourceReader(stream);
            // Every key in the resource set becomes an entry that paths are later matched against.
            _resourceFiles = reader.Cast<System.Collections.DictionaryEntry>()
                                .Select(entry => (string)entry.Key)
                                .ToArray();
            Array.Sort(_resourceFiles);
            return _resourceFiles;
        }
    }

    public static Stream? GetStreamFromResource(string path, bool throwErrorIfNotFound = true) {

        // For example "\Images\Logo.PNG" becomes "images/logo.png", the form the key list is
        // compared in.
        var resPath = path.ToLowerInvariant()
                          .Replace('\\', '/')
                          .Trim('/');
        // Only an exact match in the list counts as present.
        if (Array.IndexOf(ResourceFiles, resPath) == -1) {
            if (throwErrorIfNotFound) {
                throw new Exception(string.Concat(MemoryConverter.PublishGroup(12574), resPath));
            }
            return null;
        }
        // Opened through a relative URI built from the normalized path.
        return Application.GetResourceStream(new Uri(resPath, UriKind.Relative))
                          .Stream;
    }

    public static byte[]? GetBytesFromResource(string path, bool throwErrorIfNotFound = true) {
        using var res = GetStreamFromResource(path, throwErrorIfNotFound);

        // With the flag true, GetStreamFromResource has already thrown for a missing path, so null
        // here normally means the flag was false.
        if (res == null) {
            if (throwErrorIfNotFound) {
                throw new FileNotFoundException(string.Concat(MemoryConverter.PublishGroup(12643), path));
            }
            return null;
        }

        // The buffer is sized from the stream's length and filled with one Read call.
        var bytes = new byte[(int)res.Length];
        _ = res.Read(bytes, 0, bytes.Length);
        return bytes;
    }

    public static string? GetStringFromResource(string path, bool throwErrorIfNotFound = true) {
        using var stream = GetStreamFromResource(path, throwErrorIfNotFound);
        if (stream == null) {
            if (throwErrorIfNotFound) {
                throw new Exception(string.Concat(MemoryConverter.PublishGroup(12643), path));
            }
            return null;
        }

        // StreamReader decodes the text, using a byte order mark when one is present.
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
