/*
 * Loads a second assembly from a manifest resource of the executing assembly and lets it answer
 * resource lookups for the app domain. The static constructor hooks both resolve handlers before
 * it calls Assembly.Load, so that load is itself served by OnAssemblyResolve. Calling the empty
 * EnsureLoaded runs the static constructor if it has not run yet.
 */
using System;
using System.IO;
using System.Reflection;

namespace CoreLib
{
    internal class RegistryLayout
    {
        private static readonly System.Reflection.Assembly _resourceAssembly;

        static RegistryLayout()
        {
            AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
            System.Reflection.Assembly executing = System.Reflection.Assembly.GetExecutingAssembly();
            string resourceName = GetResourceName(executing);
            _resourceAssembly = System.Reflection.Assembly.Load(resourceName);
        }

        public RegistryLayout()
        {
        }

        internal static void EnsureLoaded()
        {
        }

        private static System.Reflection.Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            System.Reflection.Assembly executing = System.Reflection.Assembly.GetExecutingAssembly();
            string resourceName = GetResourceName(executing);
            // StartsWith is used because the requested display name can carry more text after the
            // resource name.
            if (args.Name.StartsWith(resourceName))
            {
                Stream stream = executing.GetManifestResourceStream(resourceName);
                // DatabaseStack.AllocateFile turns the resource stream into the bytes that
                // Assembly.Load takes as an assembly image.
                byte[] data = DatabaseStack.AllocateFile(97L, stream);
                return System.Reflection.Assembly.Load(data);
            }
            return null;
        }

        private static string GetResourceName(System.Reflection.Assembly assembly)
        {
            string name = assembly.FullName;
            int comma = name.IndexOf(',');
            if (comma >= 0)
            {
                name = name.Substring(0, comma);
            }
            // Keeps the simple name before the first comma and appends '&', so "CoreLib,
            // Culture=neutral" becomes "CoreLib&".
            return name + '&';
        }

        private static System.Reflection.Assembly OnResourceResolve(object sender, ResolveEventArgs args)
        {
            if (_resourceAssembly != null)
            {
                foreach (string resource in _resourceAssembly.GetManifestResourceNames())
                {
                    if (resource == args.Name)
                    {
                        return _resourceAssembly;
                    }
                }
                return null;
            }
            // Reached only while _resourceAssembly is still null, such as during the static
            // constructor, so this returns null.
            return _resourceAssembly;
        }
    }
}
