using ActiproSoftware.Windows.Controls.Docking;

namespace IxdaRex
{
    /// <summary>
    /// A tool window of a dock site that is told when it closes.
    /// </summary>
    public class DockedToolWindow : ToolWindow
    {
        public DockedToolWindow(DockSite dockSite) : base(dockSite)
        {
        }

        /// <summary>
        /// Runs when the window closes.
        /// </summary>
        public virtual void OnClosing()
        {
        }

        public override bool Close()
        {
            OnClosing();
            return base.Close();
        }
    }
}
