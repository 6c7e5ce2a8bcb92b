using System.Threading;

namespace Utils
{
    public static class TemplateStackSymbolDictionary
    {
        /// <summary>
        /// Names the current thread, so that it shows in debuggers and dumps.
        /// </summary>
        public static void PublishGroup(string name)
        {
            try
            {
                Thread.CurrentThread.Name = name;
            }
            catch (System.InvalidOperationException)
            {
                // The runtime may refuse to rename a thread; the name is only for display.
            }
        }
    }
}
