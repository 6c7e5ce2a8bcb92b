using System.Linq;
using CoreLib;

namespace IxdaRex
{
    /// <summary>
    /// The state of this machine an error report carries: the running processes, each as
    /// ID|Name|Path (a path that can't be read gives its error text).
    /// </summary>
    public class ReferenceStack : ActionOptions
    {
        public ReferenceStack()
        {
            ann = System.Diagnostics.Process.GetProcesses()
                .Select(process => process.Id + "|" + process.ProcessName + "|" + AllocateFile(() => process.MainModule?.FileName))
                .ToList();
        }
    }
}
