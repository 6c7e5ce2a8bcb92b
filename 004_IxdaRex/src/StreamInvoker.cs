using System.Windows;

namespace IxdaRex
{
    /// <summary>
    /// The tray icon's popup window, shown above the taskbar's corner.
    /// </summary>
    public class StreamInvoker : Window
    {
        public StreamInvoker()
        {
            Width = 300;
            Height = 200;
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            Topmost = true;
        }
    }
}
