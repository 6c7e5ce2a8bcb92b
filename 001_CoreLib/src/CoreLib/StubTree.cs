using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace CoreLib
{
    /// <summary>
    /// The backdoor settings: developer overrides (server addresses, paths, debug switches) read
    /// from backdoor.json beside the program. Backdoor mode is on only when that file is there.
    /// </summary>
    public static class StubTree
    {
        static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "backdoor.json");

        public static bool BackdoorEnabled => File.Exists(FilePath);

        /// <summary>The overrides, read again on each use; empty when there is no file.</summary>
        public static JObject PublishGroup => BackdoorEnabled ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
    }
}
