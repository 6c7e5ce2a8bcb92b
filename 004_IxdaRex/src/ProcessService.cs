using System;
using System.IO;
using System.Reflection;

namespace IxdaRex
{
    public class ProcessService : CoreLib.ComponentOptions
    {
        public ProcessService()
        {
            var dir = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
        }

        /// <summary>
        /// Leading separators are dropped, e.g. "/sounds/a.wav" becomes "sounds/a.wav".
        /// </summary>
        private string SaveTextFile(string path) => path.TrimStart('\\', '/');
    }
}
