// Stand-in for the Actipro docking controls (not served by any registry): plain WPF controls that
// hold the program's windows, with the members the program calls. Windows are tabs; nothing floats,
// docks or auto-hides for real.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/docking", "ActiproSoftware.Windows.Controls.Docking")]

namespace ActiproSoftware.Windows.Controls.Docking
{
    /// <summary>
    /// The root of a docking layout: holds its layout as content and knows its windows.
    /// </summary>
    public class DockSite : ContentControl
    {
        internal readonly List<DockingWindow> windows = new List<DockingWindow>();

        public event EventHandler<DockingWindowEventArgs> WindowRegistered;
        public event EventHandler<DockingWindowEventArgs> WindowActivated;
        public event EventHandler<DockingWindowEventArgs> WindowAutoHidePopupOpened;
        public event EventHandler<DockingWindowsEventArgs> WindowsClosing;

        public IEnumerable<DocumentWindow> DocumentWindows => windows.OfType<DocumentWindow>();

        public void ActivatePrimaryDocument()
        {
            DocumentWindows.FirstOrDefault()?.Activate();
        }

        internal void Register(DockingWindow window)
        {
            windows.Add(window);
            WindowRegistered?.Invoke(this, new DockingWindowEventArgs(window));
        }

        internal void Activated(DockingWindow window)
        {
            WindowActivated?.Invoke(this, new DockingWindowEventArgs(window));
        }

        internal void AutoHidden(DockingWindow window)
        {
            WindowAutoHidePopupOpened?.Invoke(this, new DockingWindowEventArgs(window));
        }

        internal void Closing(DockingWindow window)
        {
            WindowsClosing?.Invoke(this, new DockingWindowsEventArgs(new[] { window }));
            windows.Remove(window);
        }
    }

    /// <summary>
    /// A window of a dock site: a tab whose content is the window's content.
    /// </summary>
    public class DockingWindow : TabItem
    {
        protected DockingWindow()
        {
        }

        protected DockingWindow(DockSite dockSite)
        {
            DockSite = dockSite;
            dockSite?.Register(this);
        }

        public DockSite DockSite { get; private set; }

        public string Title
        {
            get => Header as string;
            set => Header = value;
        }

        public bool IsOpen { get; private set; } = true;

        public void Activate()
        {
            IsSelected = true;
            DockSite?.Activated(this);
        }

        public virtual void Close()
        {
            DockSite?.Closing(this);
            IsOpen = false;
            (Parent as ItemsControl)?.Items.Remove(this);
        }
    }

    public class DocumentWindow : DockingWindow
    {
        /// <summary>
        /// A document window made without a dock site; the flag changes nothing here.
        /// </summary>
        public DocumentWindow(bool register)
        {
        }

        public DocumentWindow(DockSite dockSite) : base(dockSite)
        {
        }
    }

    public class ToolWindow : DockingWindow
    {
        public ToolWindow()
        {
        }

        public void Dock()
        {
            Activate();
        }

        public void AutoHide()
        {
            DockSite?.AutoHidden(this);
        }
    }

    /// <summary>
    /// Tool windows shown as tabs.
    /// </summary>
    public class ToolWindowContainer : TabControl
    {
    }

    /// <summary>
    /// The layout's parts side by side.
    /// </summary>
    public class SplitContainer : DockPanel
    {
    }

    /// <summary>
    /// The area for documents.
    /// </summary>
    public class Workspace : ContentControl
    {
    }

    /// <summary>
    /// Document windows shown as tabs.
    /// </summary>
    public class TabbedMdiHost : TabControl
    {
    }

    public class DockingWindowEventArgs : EventArgs
    {
        public DockingWindowEventArgs(DockingWindow window)
        {
            Window = window;
        }

        public DockingWindow Window { get; }
    }

    public class DockingWindowsEventArgs : EventArgs
    {
        public DockingWindowsEventArgs(IEnumerable<DockingWindow> windows)
        {
            Windows = windows.ToList();
        }

        public IList<DockingWindow> Windows { get; }
    }
}
