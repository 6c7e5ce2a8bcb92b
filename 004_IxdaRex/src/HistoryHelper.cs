/*
 * Adds a host submenu to the top of a context menu and acts on whatever hop row the callback
 * returns at the moment of each action. The constructor builds the items and hooks the menu's
 * Opened event to UpdateContextMenu, which refreshes headers and visibility every time the menu
 * opens. ContextMenuOpening can stop the menu from opening when there is no host. Copy actions
 * write to the clipboard and then call MainWindow.Instance.DisposeBuilder. Search and lookup are
 * passed to subscribers through the SearchDatabaseForHost and RunDnsNameLookup events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxdaRex.WPF;
using Seldevel.Controller;
using Seldevel.Model;

namespace IxdaRex
{
  internal class HistoryHelper
  {
    /// <summary>
    /// Each handler queries this again, so every action uses the row current at click time rather
    /// than one captured earlier.
    /// </summary>
    private readonly Func<HopRow> hopRowCallback;
    private MenuItem mainNode;
    private MenuItem copyHostnameItem;
    private MenuItem ipNode;

    public event Action<ICollector, IHost> RunDnsNameLookup;

    public event DockingPaneEventArgs SearchDatabaseForHost;

    public HistoryHelper(ContextMenu contextMenu, Func<HopRow> hopRowCallback)
    {
      this.hopRowCallback = hopRowCallback;
      this.mainNode = new MenuItem()
      {
        Header = (object) Tr.PalList.TheHostAddress
      };
      // Index 0 puts the submenu above any items the menu already holds.
      contextMenu.Items.Insert(0, (object) this.mainNode);
      MenuItem menuItem1 = new MenuItem();
      menuItem1.Header = (object) Tr.PalList.ListEntry;
      menuItem1.Click += new RoutedEventHandler(this.CopyIP);
      this.mainNode.Items.Add((object) menuItem1);
      this.copyHostnameItem = new MenuItem();
      this.copyHostnameItem.Header = (object) Tr.PalList.CopyHostName;
      this.copyHostnameItem.Click += new RoutedEventHandler(this.CopyHostname);
      this.mainNode.Items.Add((object) this.copyHostnameItem);
      MenuItem menuItem2 = new MenuItem();
      menuItem2.Header = (object) Tr.PalList.SearchForHost;
      menuItem2.Click += new RoutedEventHandler(this.SearchForHost);
      this.mainNode.Items.Add((object) menuItem2);
      MenuItem menuItem3 = new MenuItem();
      menuItem3.Header = (object) Tr.PalList.LookUpHostname;
      menuItem3.Click += new RoutedEventHandler(this.LookUpHostname);
      this.mainNode.Items.Add((object) menuItem3);
      this.ipNode = new MenuItem();
      this.ipNode.Header = (object) Tr.PalList.BackUpServerProcessing;
      // Headers and visibility are recalculated from the current row on every open.
      contextMenu.Opened += new RoutedEventHandler(this.UpdateContextMenu);
    }

    public void ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      HopRow hopRow = this.hopRowCallback();
      if (hopRow != null && hopRow.Host != null)
        return;
      // Marking the event handled keeps WPF from showing the menu, so it opens only when a row
      // exists and that row has a host.
      e.Handled = true;
    }

    private void SearchForHost(object sender, RoutedEventArgs e)
    {
      HopRow hopRow = this.hopRowCallback();
      IHost host = hopRow?.Host;
      if (host == null)
        return;
      var prompt = new ActivatorFactory(host.PreferredName) { Owner = MainWindow.Instance, Title = Tr.PalList.SearchForThisHosts };
      // Cancelling the dialog, or entering blank or whitespace-only text, ends the search without
      // raising the event.
      string hostname = prompt.ShowDialog() == true ? prompt.colorInstance.Text : "";
      if (string.IsNullOrWhiteSpace(hostname))
        return;
      this.SearchDatabaseForHost(hopRow.Collector, host, hostname);
    }

    private void LookUpHostname(object sender, RoutedEventArgs e)
    {
      // The host is fetched again by HostID from the collector of the row's TraceGraphRow; 0 is
      // passed as the id when the row's Host is null.
      IHost host = this.hopRowCallback().TraceGraphRow?.Collector.GetHost(this.hopRowCallback()?.Host.HostID ?? 0);
      if (host == null)
        return;
      this.RunDnsNameLookup(this.hopRowCallback().TraceGraphRow.Collector, host);
    }

    private void UpdateContextMenu(object sender, RoutedEventArgs e)
    {
      HopRow hop = this.hopRowCallback();
      // The chained assignment gives ipNode and mainNode the same visibility, shown only for a
      // host that is not null and not IsEmpty().
      this.ipNode.Visibility = this.mainNode.Visibility = hop?.Host != null && !hop.Host.IsEmpty() ? Visibility.Visible : Visibility.Collapsed;
      // The copy-hostname item also needs a non-blank host name for which
      // VectorSerializer.PublishGroup returns false.
      this.copyHostnameItem.Visibility = hop?.Host != null && !string.IsNullOrWhiteSpace(hop.Host.HostName) && !VectorSerializer.PublishGroup(hop.Host.HostName, Tr.PalList.WithOutHostnameParentheses) ? Visibility.Visible : Visibility.Collapsed;
      // With no row, both headers fall back to the NotSelected text.
      this.mainNode.Header = hop != null ? (object) hop.Name : (object) Tr.PalList.NotSelected;
      this.ipNode.Header = hop != null ? (object) hop.IP : (object) Tr.PalList.NotSelected;
    }

    private void CopyIP(object sender, RoutedEventArgs e)
    {
      HopRow hopRow = this.hopRowCallback();
      object obj;
      if (hopRow == null)
        obj = (object) Tr.PalList.NotSelected;
      else
        obj = (object) hopRow.IP;
      // With no row, the NotSelected text is what lands on the clipboard.
      Clipboard.SetDataObject(obj);
      MainWindow.Instance.DisposeBuilder(Tr.PalList.ResourceID, string.Empty, null, true, null, -1);
    }

    private void CopyHostname(object sender, RoutedEventArgs e)
    {
      HopRow hopRow = this.hopRowCallback();
      object obj;
      if (hopRow == null)
        obj = (object) Tr.PalList.NotSelected;
      else
        obj = (object) hopRow.Name;
      Clipboard.SetDataObject(obj);
      // Same flow as CopyIP, but it copies the row's Name and passes UserId instead of ResourceID.
      MainWindow.Instance.DisposeBuilder(Tr.PalList.UserId, string.Empty, null, true, null, -1);
    }
  }
}
