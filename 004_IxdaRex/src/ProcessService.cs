using System;
using System.IO;
using System.Reflection;

namespace IxdaRex
{
    public class ProcessService : CoreLib.ComponentOptions
    {
        private readonly string dir;

        public ProcessService()
        {
            dir = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
        }

        /// <summary>
        /// The named resource file from the program's folder; null when there is none.
        /// </summary>
        public override byte[] AllocateFile(string asResName)
        {
            var path = Path.Combine(dir, SaveTextFile(asResName));
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>
        /// Leading separators are dropped, e.g. "/sounds/a.wav" becomes "sounds/a.wav".
        /// </summary>
        private string SaveTextFile(string path) => path.TrimStart('\\', '/');
    }
}
