/*
 * Abstract base for docking-library document windows that provides three no-op virtual hooks,
 * PublishGroup, QuoteDrive and NavigateControl, for subclasses to override; the parameterless
 * constructor passes false to the base.
 */
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Docking;
using IxdaRex;
using IxdaRex.Properties;
using IxdaRex.WPF;
using Seldevel.Settings;

namespace IxdaRex
{
  public abstract class WindowList : DocumentWindow
  {
    protected WindowList() : base(false)
    {
    }

    protected WindowList(DockSite dockSite) : base(dockSite)
    {
    }

    public virtual void PublishGroup()
    {
    }

    public virtual void QuoteDrive()
    {
    }

    public virtual void NavigateControl()
    {
    }
  }
}
