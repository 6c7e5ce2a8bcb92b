using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Threading.Tasks;

namespace IxdaRex;

public static class ServerOptions
{
    /// <summary>
    /// Copies input to a temp file and runs the executable on it with the option and both paths. It
    /// then opens the output file. The caller owns the returned stream.
    /// </summary>
    public static async Task<FileStream> PublishGroup(string executablePath, Stream input, int option = 7)
    {
        string tempFileName = Path.GetTempFileName();
        try
        {
            // GetTempFileName has already created the file, so FileMode.Open succeeds.
            using (FileStream stream = new FileStream(tempFileName, FileMode.Open))
            {
                // Rewinds so the whole input is copied. Input must be seekable.
                input.Seek(0L, SeekOrigin.Begin);
                await input.CopyToAsync(stream);
                await stream.FlushAsync();
            }

            string outputFileName = Path.GetTempFileName();
            string arguments = string.Format(IxdaRex.MemoryConverter.PublishGroup(42872), option, tempFileName, outputFileName);
            ProcessStartInfo info = new ProcessStartInfo(executablePath, arguments)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = new Process
            {
                StartInfo = info
            })
            {
                if (!process.Start())
                {
                    throw new Exception(IxdaRex.MemoryConverter.PublishGroup(42909));
                }

                await Task.WhenAny(process.StandardError.ReadToEndAsync(), process.StandardOutput.ReadToEndAsync());
                return new FileStream(outputFileName, FileMode.Open);
            }
        }
        finally
        {
            // Only the input temp file is removed here. A failed delete is ignored so it cannot
            // hide the result or an earlier exception.
            try
            {
                File.Delete(tempFileName);
            }
            catch
            {
            }
        }
    }
}
