using System.Diagnostics;

namespace Utils
{
    public static class StubTypeSymbolDictionary
    {
        /// <summary>
        /// Runs a program with the given arguments, waits for it to end and returns what it wrote
        /// to standard output.
        /// </summary>
        public static string QuoteDrive(string path, params string[] arguments)
        {
            var info = new ProcessStartInfo(path)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            foreach (var argument in arguments)
                info.ArgumentList.Add(argument);
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
