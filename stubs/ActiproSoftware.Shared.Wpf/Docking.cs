// Stand-in for the Actipro docking controls (not served by any registry): plain WPF controls that
// hold the program's windows, with the members the program calls. Windows are tabs; nothing floats,
// docks or auto-hides for real.
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
        public event EventHandler<DockingWindowEventArgs> WindowDeactivated;
        public event EventHandler<DockingWindowEventArgs> WindowAutoHidePopupOpened;
        public event EventHandler<DockingWindowsEventArgs> WindowsClosing;
        public event EventHandler<DockingWindowEventArgs> WindowClosed;

        public DockSite()
        {
            // Tool windows declared in the site's content join it once it is loaded.
            Loaded += (sender, e) =>
            {
                foreach (var window in Descendants<ToolWindow>(Content as DependencyObject).Where(window => window.DockSite == null).ToList())
                {
                    window.DockSite = this;
                    Register(window);
                }
            };
        }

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

        /// <summary>
        /// The window activated last.
        /// </summary>
        public DockingWindow ActiveWindow { get; private set; }

        internal void Activated(DockingWindow window)
        {
            if (ActiveWindow == window)
                return;
            // A window that no container holds shows as a tab of the site's document host once it
            // is first activated.
            if (window.Parent == null)
                Descendants<TabbedMdiHost>(Content as DependencyObject).FirstOrDefault()?.Items.Add(window);
            if (ActiveWindow != null)
                WindowDeactivated?.Invoke(this, new DockingWindowEventArgs(ActiveWindow));
            ActiveWindow = window;
            WindowActivated?.Invoke(this, new DockingWindowEventArgs(window));
        }

        private static IEnumerable<T> Descendants<T>(DependencyObject element) where T : DependencyObject
        {
            if (element == null)
                yield break;
            if (element is T found)
                yield return found;
            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
                foreach (var descendant in Descendants<T>(child))
                    yield return descendant;
        }

        internal void AutoHidden(DockingWindow window)
        {
            WindowAutoHidePopupOpened?.Invoke(this, new DockingWindowEventArgs(window));
        }

        /// <summary>
        /// Tells the listeners the window closes; false when one of them cancels it.
        /// </summary>
        internal bool Closing(DockingWindow window)
        {
            var args = new DockingWindowsEventArgs(new[] { window });
            WindowsClosing?.Invoke(this, args);
            if (args.Cancel)
                return false;
            windows.Remove(window);
            return true;
        }

        internal void Closed(DockingWindow window)
        {
            WindowClosed?.Invoke(this, new DockingWindowEventArgs(window));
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

        public DockSite DockSite { get; internal set; }

        public string Title
        {
            get => Header as string;
            set => Header = value;
        }

        public bool IsOpen { get; private set; } = true;

        /// <summary>
        /// Whether the window is its dock site's active window.
        /// </summary>
        public bool IsActive => DockSite != null && DockSite.ActiveWindow == this;

        /// <summary>
        /// Whether the user may close the window; null leaves it to the dock site.
        /// </summary>
        public bool? CanClose { get; set; } = true;

        /// <summary>
        /// The window's name in a saved layout.
        /// </summary>
        public string SerializationId { get; set; }

        public Guid UniqueId { get; } = Guid.NewGuid();

        public DockingWindowState State { get; protected set; }

        public void Activate()
        {
            // A closed window opens again where it was.
            if (!IsOpen)
            {
                IsOpen = true;
                container?.Items.Add(this);
                if (DockSite != null && !DockSite.windows.Contains(this))
                    DockSite.windows.Add(this);
            }
            IsSelected = true;
            DockSite?.Activated(this);
            // An auto-hidden window shows by sliding out its popup.
            if (State == DockingWindowState.AutoHide)
                DockSite?.AutoHidden(this);
        }

        private ItemsControl container;

        /// <summary>
        /// Closes the window; false when a listener of the dock site keeps it open.
        /// </summary>
        public virtual bool Close()
        {
            if (DockSite != null && !DockSite.Closing(this))
                return false;
            IsOpen = false;
            container = Parent as ItemsControl;
            container?.Items.Remove(this);
            DockSite?.Closed(this);
            return true;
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

        public ToolWindow(DockSite dockSite) : base(dockSite)
        {
        }

        /// <summary>
        /// Whether the window may auto-hide; null leaves it to the dock site.
        /// </summary>
        public bool? CanAutoHide { get; set; }

        public void Dock()
        {
            State = DockingWindowState.Docked;
            Activate();
        }

        public void AutoHide()
        {
            State = DockingWindowState.AutoHide;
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
        /// <summary>
        /// Whether the tab strips offer a button for a new tab; nothing shows it here.
        /// </summary>
        public bool ContainersHaveNewTabButtons { get; set; }
    }

    public class DockingWindowEventArgs : EventArgs
    {
        public DockingWindowEventArgs(DockingWindow window)
        {
            Window = window;
        }

        public DockingWindow Window { get; }
    }

    public enum DockingWindowState
    {
        Docked,
        AutoHide
    }

    public class DockingWindowsEventArgs : CancelEventArgs
    {
        public DockingWindowsEventArgs(IEnumerable<DockingWindow> windows)
        {
            Windows = windows.ToList();
        }

        public IList<DockingWindow> Windows { get; }
    }
}

namespace ActiproSoftware.Windows.Controls.Docking.Serialization
{
    using System.Collections.Generic;

    /// <summary>
    /// A dock site's layout as the program keeps it with a squad: its document windows.
    /// </summary>
    public class XmlDockSiteLayout
    {
        public List<XmlDockingWindow> DocumentWindows { get; set; } = new List<XmlDockingWindow>();
    }

    /// <summary>
    /// One window of a layout: its name and the details the program keeps for it.
    /// </summary>
    public class XmlDockingWindow
    {
        public string SerializationId { get; set; }

        public object Tag { get; set; }
    }
}
