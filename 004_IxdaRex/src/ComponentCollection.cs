using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using IxdaRex.WPF.Helpers;

namespace IxdaRex {
    public static class ComponentCollection {
        private const int ShowNormal = 1;
        private const int ShowMinimized = 2;

        [DllImport("user32.dll", EntryPoint = "SetWindowPlacement")]

        private static extern bool SetWindowPlacement(IntPtr windowHandle, [In] ref WINDOWPLACEMENT placement);

        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]

        private static extern bool GetWindowPlacement(IntPtr windowHandle, out WINDOWPLACEMENT placement);

        static System.Text.Encoding encoding = new System.Text.UTF8Encoding();

        /// <summary>
        /// Null or empty input leaves the window unchanged. Malformed JSON is ignored.
        /// </summary>
        public static void NavigateControl(IntPtr windowHandle, string placementJson) {
            if (string.IsNullOrEmpty(placementJson))
                return;

            try
            {
                WINDOWPLACEMENT placement = JsonConvert.DeserializeObject<WINDOWPLACEMENT>(placementJson);
                // The Win32 call needs length set to the struct size. The stored value is not
                // relied on.
                placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                placement.flags = 0;
                // A saved minimized state is restored as normal, so the window never reopens
                // minimized.
                placement.showCmd = (placement.showCmd == ShowMinimized ? ShowNormal : placement.showCmd);

                bool restored = SetWindowPlacement(windowHandle, ref placement);
            }
            catch (JsonException)
            {
                return;
            }
        }

        /// <summary>
        /// Produces the JSON that NavigateControl accepts to restore this placement later.
        /// </summary>
        public static string AllocateFile(IntPtr windowHandle) {
            WINDOWPLACEMENT placement;
            // GetWindowPlacement also needs length set before the call.
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            bool retrieved = GetWindowPlacement(windowHandle, out placement);
            return JsonConvert.SerializeObject(placement);
        }
    }
}
