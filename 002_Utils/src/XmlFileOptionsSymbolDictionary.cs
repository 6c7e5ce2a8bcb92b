using System;
using System.Threading.Tasks;

namespace Utils
{
    /// <summary>
    /// Runs a task and routes its fault to a handler instead of the caller.
    /// </summary>
    public static class XmlFileOptionsSymbolDictionary
    {
        /// <summary>
        /// Fire and forget: the task runs on, and a fault goes to the handler.
        /// </summary>
        public static void QuoteDrive(Task task, Action<Exception> onError)
        {
            _ = NavigateControl(task, onError);
        }

        /// <summary>
        /// A task that ends when the given one ends, and never faults: a fault goes to the handler.
        /// </summary>
        public static async Task NavigateControl(Task task, Action<Exception> onError)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
            }
        }
    }
}
