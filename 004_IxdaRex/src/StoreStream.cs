using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace IxdaRex {
    public static class StoreStream {
        private const string LibuvDll = "libuv.dll";

        
        [DllImport("Kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string fileName);

        /// <summary>
        /// Runs at most once per process. The library path is picked by process bitness, so a
        /// 32-bit process loads the 32-bit build.
        /// </summary>
        private static Lazy<bool> loaded = new Lazy<bool>(() =>
        {
            string directory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string platformFolder = Environment.Is64BitProcess ? MemoryConverter.PublishGroup(59791) : MemoryConverter.PublishGroup(59784);

            string libraryPath = Path.Combine(directory, platformFolder, MemoryConverter.PublishGroup(59798));
            IntPtr module = LoadLibrary(libraryPath);
            return true;
        });

        /// <summary>
        /// Call before anything that needs the native library. Later calls reuse the first result.
        /// </summary>
        public static void QuoteDrive() {
            if (!loaded.Value)
                throw new Exception(MemoryConverter.PublishGroup(40692));
        }
    }
}
