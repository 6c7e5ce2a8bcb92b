using System.Diagnostics;
using IxdaRex;

namespace GardeDor.Windows;

public static class OpenFileExplorer
{
    /// <summary>
    /// Starts the program from offset 373 with filePath placed into the format from offset 336. It
    /// does not wait for it.
    /// </summary>
    public static void Open(string filePath)
    {
        string arguments = string.Format(IxdaRex.MemoryConverter.PublishGroup(336), filePath);
        Process process = Process.Start(new ProcessStartInfo
        {
            FileName = MemoryConverter.PublishGroup(373),
            Arguments = arguments
        });
    }
}
