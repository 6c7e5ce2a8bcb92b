/*
 * Answers platform questions once per process: whether the runtime is Windows or Linux, and
 * whether assemblies whose names pass PathCollection.PublishGroup against three looked-up strings
 * are loaded. Each answer sits in a Lazy<bool>, whose default mode runs the test on a single
 * thread and caches the result. The public properties only read those caches.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace CoreLib
{
    public static class ConnectionSite
    {
        private static Lazy<bool> isWindows = new Lazy<bool>(() => RuntimeInformation.IsOSPlatform(OSPlatform.Windows));

        private static Lazy<bool> isLinux = new Lazy<bool>(() => RuntimeInformation.IsOSPlatform(OSPlatform.Linux));

        /// <summary>
        /// The scan covers only assemblies already loaded into the current AppDomain when the
        /// property is first read; an assembly loaded later never changes the cached answer.
        /// </summary>
        private static Lazy<bool> isFirstAssemblyLoaded = new Lazy<bool>(() => AppDomain.CurrentDomain.GetAssemblies().Any(assembly => PathCollection.PublishGroup(assembly.GetName().Name, ViewTree.PublishGroup(149445))));

        private static Lazy<bool> isSecondAssemblyLoaded = new Lazy<bool>(() => AppDomain.CurrentDomain.GetAssemblies().Any(assembly => PathCollection.PublishGroup(assembly.GetName().Name, ViewTree.PublishGroup(149468))));

        private static Lazy<bool> isThirdAssemblyLoaded = new Lazy<bool>(() => AppDomain.CurrentDomain.GetAssemblies().Any(assembly => PathCollection.PublishGroup(assembly.GetName().Name, ViewTree.PublishGroup(149491))));

        /// <summary>
        /// Reads the two other caches with ||, so AllocateFile is consulted only when
        /// NavigateControl is false; the combined answer is then cached on its own.
        /// </summary>
        private static Lazy<bool> isFirstOrSecondAssemblyLoaded = new Lazy<bool>(() => NavigateControl || AllocateFile);

        public static bool PublishGroup => isWindows.Value;

        public static bool QuoteDrive => isLinux.Value;

        public static bool NavigateControl => isFirstAssemblyLoaded.Value;

        public static bool AllocateFile => isSecondAssemblyLoaded.Value;

        public static bool FindXmlFile => isThirdAssemblyLoaded.Value;

        public static bool DisableDatabase => isFirstOrSecondAssemblyLoaded.Value;
    }
}
