using System;
using Seldevel.Controller;

namespace IxdaRex
{
    /// <summary>
    /// The welcome window, a page of the program; its page text is a hidden entry, so it shows a
    /// placeholder named after it. A forced welcome stays above the main window.
    /// </summary>
    public class FunctionContext : AspectQueue
    {
        public FunctionContext(ServerConnection connection, bool forced)
            : base(connection, nameof(FunctionContext))
        {
            Topmost = forced;
        }

        /// <summary>
        /// A forced welcome window comes back to the front when it loses it.
        /// </summary>
        public void Window_Deactivated(object sender, EventArgs e)
        {
            Topmost = true;
        }
    }
}
