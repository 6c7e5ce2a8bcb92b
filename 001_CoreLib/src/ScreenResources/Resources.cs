using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ScreenResources
{
    /// <summary>
    /// The screen resources: files embedded in the program's assemblies (settings pages, their
    /// traits and templates, the alert types' settings), looked up by name.
    /// </summary>
    public static class Resources
    {
        static Assembly[] Assemblies => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        /// <summary>
        /// The text of the named resource; null when it is missing, unless throwIfMissing is set.
        /// </summary>
        public static string GetString(string name, bool throwIfMissing)
        {
            foreach (var assembly in Assemblies)
            {
                using (var stream = assembly.GetManifestResourceStream(name))
                {
                    if (stream != null)
                        using (var reader = new StreamReader(stream))
                            return reader.ReadToEnd();
                }
            }
            if (throwIfMissing)
                throw new FileNotFoundException("Screen resource not found: " + name, name);
            return null;
        }

        /// <summary>
        /// The names of the resources that start with the prefix.
        /// </summary>
        public static string[] GetResourceEntries(string prefix)
        {
            return Assemblies.SelectMany(SafeNames).Where(n => n.StartsWith(prefix ?? string.Empty, StringComparison.Ordinal)).Distinct().ToArray();
        }

        static string[] SafeNames(Assembly assembly)
        {
            try
            {
                return assembly.GetManifestResourceNames();
            }
            catch (NotSupportedException)
            {
                return new string[0];
            }
        }
    }
}
