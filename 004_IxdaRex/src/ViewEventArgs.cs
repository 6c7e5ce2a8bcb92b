/*
 * Looks up an IP address for a target while a busy indicator is shown over the main window.
 */
using CoreLib;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace IxdaRex
{
    public class ViewEventArgs
    {
        public ViewEventArgs ()
        {
        }

        public static async Task<IPAddress> PublishGroup (PageProvider target)
        {
            CancellationTokenSource cts = new CancellationTokenSource();

            var ipTask = FormSerializer.AllocateFile(DeviceToken.colorInstance, target);
            // The indicator watches ipTask and appears after half a second, and the method then
            // returns the task's own result or rethrows its exception.
            BuilderManager busyIndicator = BuilderManager.NavigateControl(MemoryConverter.PublishGroup(48039), ipTask, IxdaRex.WPF.MainWindow.Instance, null, TimeSpan.FromSeconds(0.5), false, cts, false, null, false);
            return await ipTask;
        }
    }
}
