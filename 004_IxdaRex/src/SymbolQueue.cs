using CoreLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Seldevel.Model;
using Seldevel.Settings;
using IxdaRex.WPF;


namespace IxdaRex
{
	/// <summary>
	/// Provides the coordination of updating the View with the number of time graphs and summary rows the user has 
	/// configured.  It also is responsible for updating the size of these objects as the user changes the size of the 
	/// view/scroll control that contains them.
	/// </summary>
	public class SymbolQueue : ObservableCollection<MenuList>
	{
		#region Constructor
		/// <summary>
		/// Each instance binds itself as the items source of the given control, so one SymbolQueue
		/// should own one ItemsControl.
		/// </summary>
		public SymbolQueue(BitmapQueue newTimeGraphVM, DisplaySettings displaySettings, AddinManager tgvmCollection, ItemsControl itemsControl, bool forSummary, ScrollViewer container = null)
		{
			ScrollTimer = new DispatcherTimer();
			ScrollTimer.Interval = TimeSpan.FromMilliseconds(750);
			ScrollTimer.Tick += ScrollTimer_Tick;

			ForSummary = forSummary;
			_itemsControl = itemsControl;

			GraphTemporals = newTimeGraphVM;

			DisplaySettings = displaySettings;
			this._tgvmCollection = tgvmCollection;

			_itemsControl.SizeChanged += _itemsControl_SizeChanged;

			_itemsControl.ItemsSource = this;

			tgvmCollection.QuoteDrive += TgvmCollection_ClientsUpdated;

			this.CollectionChanged += SymbolQueue_CollectionChanged;

			// Without a container nothing sizes the graphs here; the first fit waits for a size
			// change or a collection change.
			if (container == null) return;

			_container = container;
			_container.SizeChanged += _container_SizeChanged;
			FindAssistant();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Identifies whether the timegraphs contained in this collection are summary time graphs
		/// </summary>
		public bool ForSummary { get; set; }

		/// <summary>
		/// The Basic View model used to generate graphs in this collection
		/// </summary>
		public BitmapQueue GraphTemporals { get; set; }

		private DisplaySettings _displaySettings;

		/// <summary>
		/// Display settings to use to display timegraphs in this collection
		/// </summary>
		public DisplaySettings DisplaySettings
		{
			get { return _displaySettings; }
			set
			{
				_displaySettings = value;
			}
		}

		/// <summary>
		/// Dispatch timer used to manage the horizontal scrolling feature
		/// </summary>
		public DispatcherTimer ScrollTimer { get; set; }

		/// <summary>
		/// Gets the height of the time graphs in this collection based on user configuration.
		/// </summary>
		public int tgHeight => _tgvmCollection.GetHeightFromSettings();

		/// <summary>
		/// Gets or sets the scroll control that contains this collection
		/// </summary>
		private ScrollViewer _container { get; set; }

		/// <summary>
		/// Gets or sets the control that contains this collection as a list
		/// </summary>
		private ItemsControl _itemsControl { get; set; }

		/// <summary>
		/// Gets or sets the source of the time graph view models shown in this collection
		/// </summary>
		private AddinManager _tgvmCollection { get; set; }

		#endregion

		#region Native props

		private int _scrollTimerTicks { get; set; }

		#endregion

		#region Event responders

		/// <summary>
		/// Runs an action on the dispatcher of the control that contains this collection
		/// </summary>
		private void InvokeOnItemsDispatcher(Action action, TimeSpan timeout)
		{
			// Send is the highest dispatcher priority, so the action runs ahead of pending layout
			// and input work.
			_itemsControl.Dispatcher.Invoke(action, DispatcherPriority.Send, CancellationToken.None, timeout);
		}

		/// <summary>
		/// Responds to ClientsUpdated events
		/// </summary>
		private void TgvmCollection_ClientsUpdated(StoreFactory vm)
		{
			// This responds to any event that modifies the number of timegraphs / clients we're managing
			// and handles the work of updating the collection.

			if (vm.NewTimeGraphVM != null)
				vm.NewTimeGraphVM.InvokeOnMainThread = InvokeOnItemsDispatcher;

			// Off the UI thread the whole handler re-runs synchronously on the items dispatcher
			// and returns, so the collection is only changed there.
			if (!_itemsControl.Dispatcher.CheckAccess())
			{
				_itemsControl.Dispatcher.Invoke(DispatcherPriority.Normal,
					new Action(() => TgvmCollection_ClientsUpdated(vm)));
				return;
			}
			else
			{
				var tgVmsPedigree = _tgvmCollection.DeleteBitmap();
				// A snapshot is iterated so that removing items does not disturb the loop.
				var thisPedigree = this.ToArray();

				//Remove MenuLists that are no longer active
				for (int i = 0; i < thisPedigree.Length; i++)
				{
					var tg = thisPedigree[i];
					if (!tgVmsPedigree.Any(x => ReferenceEquals(x, tg.GraphVM)))
					{
						tg.GraphVM.QuoteBookmark -= UpdateBookmark;
						Remove(tg);
					}
				}

				//Add MenuLists that are now active
				foreach (var tgvm in tgVmsPedigree)
				{
					// Matching is by reference, so a view model already shown is never added
					// twice.
					if (this.Any(x => ReferenceEquals(x.GraphVM, tgvm))) continue;

					tgvm.QuoteBookmark += UpdateBookmark;

					var displaySettings = ForSummary
						? IxdaRex.WPF.MainWindow.Settings.GetClientConfiguration(tgvm.Collector.GetConfigurationID()).DisplaySettings
						: DisplaySettings;

					var newTimegraph = new MenuList(this, tgvm, GraphTemporals, displaySettings, _container);
					newTimegraph.TimegraphMousedOverEvent += NewTimegraph_TimegraphMousedOver;
					Add(newTimegraph);

					// Scrolls to Count * tgHeight, the bottom, so the newest graph stays in view;
					// with 8 graphs at 50 that is 400.
					if (_container?.VerticalScrollBarVisibility == ScrollBarVisibility.Auto)
						_container?.ScrollToVerticalOffset(this.Count() * tgHeight);
				}
			}

			// Summary collections keep the order in which the graphs were added.
			if (!ForSummary)
				UncheckPane();

			_itemsControl.InvalidateProperty(ItemsControl.HasItemsProperty);
		}

		/// <summary>
		/// Responds to TimegraphMousedOverEvents in MenuList instances contained in this collection
		/// </summary>
		/// <param name="ip">ClientID that the mouse is over</param>
		private void NewTimegraph_TimegraphMousedOver(string ip)
		{
			// Popups close on every graph whose collector differs; graphs sharing the hovered
			// collector keep their state.
			foreach (var tg in this)
				if (ip != tg.GraphVM.Collector.CollectorID)
					tg.GraphCanvas.PublishGroup.IsOpen = false;
		}

		/// <summary>
		/// Gets the object that contains the model that represents the timegraph
		/// </summary>
		/// <param name="newHost"></param>
		public MenuList AllocateFile(IHost newHost)
		{
			if (newHost == null) return null;

			// IHost is an interface, so == compares references.
			return this.FirstOrDefault(x => x.GraphVM.Host == newHost);
		}

		/// <summary>
		/// Not supported; always throws.  Use Add instead.
		/// </summary>
		/// <param name="tg">The timegraph to add to this collection</param>
		[Obsolete("Warning: Do not use Add, use AddTimeGraph() instead or unintended results will occur.")]
		public void FindXmlFile(MenuList tg)
		{
			throw new Exception(Resx.Engine[48341] ?? "");
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Orders the timegraphs in this collection by hop number.
		/// </summary>
		public void UncheckPane()
		{
			var sortedList = this.OrderBy(x => x.GraphVM.HopNumber).ToList();
			QuoteBookmark(sortedList);
		}

		/// <summary>
		/// Updates order of this collection.
		/// Used by UncheckPane()
		/// </summary>
		/// <param name="sortedList"></param>
		public void QuoteBookmark(List<MenuList> sortedList)
		{
			// After each pass, slots 0 to hop match sortedList. Each Move raises
			// CollectionChanged, which resizes every graph.
			for (int hop = 0; hop < sortedList.Count; hop++)
			{
				var indexOf = IndexOf(sortedList[hop]);
				if (indexOf != hop)
					Move(indexOf, hop);
			}
		}

		/// <summary>
		/// Responds to bookmark events from the time graph view models by reordering the collection on the UI thread.
		/// </summary>
		private void UpdateBookmark(object sender, ushort systemIndex)
		{
			// Blocks the raising thread until the reorder finishes. Sender and index are not used.
			IxdaRex.WPF.MainWindow.Instance.Dispatcher.Invoke(DispatcherPriority.Normal,
				new Action(UpdateBookmark));
		}

		public void CloseComponent()
		{
			foreach (var tg in this)
				tg.SelectMenuItem();
		}

		#endregion

		#region Native methods

		private void UpdateBookmark()
		{
			if (ForSummary) return;

			UncheckPane();
		}

		/// <summary>
		/// Causes the timegraph view to navigate and shift content displayed for the client that matches the 
		/// parameters.  Used to respond to selection changed events in the time graph display grid.
		/// </summary>
		/// <param name="ip">IP address of timegraph client to navigate to</param>
		/// <param name="hostID">Unique ID of specific host to navigate to</param>
		public void ClearMenuItem(string ip, int hostID)
		{
			if (_container == null) return;

			int targetIndex = -1;
			for (var tgIndex = 0; tgIndex < Items.Count; tgIndex++)
			{
				var tg = Items[tgIndex];
				if (tg.GraphVM.Collector.CollectorID != ip) continue;
				if (tg.GraphVM.Host.HostID != hostID) continue;

				targetIndex = tgIndex;
				break;
			}

			if (targetIndex == -1) return;

			// Example: viewport 600 and tgHeight 50 give 12 items per page; offset 100 gives first
			// index 2. For target 20, 20 - 2 >= 12, so it scrolls to (20 - 6) * 50 = 700.
			// Math.Round rounds halves to even.
			var itemsPerPage = Math.Round(_container.ViewportHeight / tgHeight);
			var currentFirstIndex = Math.Round(_container.VerticalOffset / tgHeight);

			var target = targetIndex - Math.Round(itemsPerPage / 2.0);
			if (targetIndex > currentFirstIndex)
			{
				if (targetIndex - currentFirstIndex >= itemsPerPage)
				{
					//selected item is in a downward direction, so we bring the window down by on target when at the bottom
					_container.ScrollToVerticalOffset(target * tgHeight);
				}
			}
			else
			{
				// A target equal to the first visible index does not scroll.
				if (currentFirstIndex - targetIndex > itemsPerPage || targetIndex < currentFirstIndex)
				{
					_container.ScrollToVerticalOffset(target * tgHeight);
				}
			}
		}

		/// <summary>
		/// Stops the scroll timer once it has ticked
		/// </summary>
		private void ScrollTimer_Tick(object sender, EventArgs e)
		{
			// The count is always above zero here, so the timer stops on its first tick.
			if (++_scrollTimerTicks > 0)
			{
				ScrollTimer.Stop();
				_scrollTimerTicks = 0;
			}
		}

		/// <summary>
		/// Resizes timegraphs based on scrolling control attached to this collection
		/// </summary>
		public void FindAssistant()
		{
			// Without a container the control's own height is used.
			double height = _container?.ActualHeight ?? _itemsControl.ActualHeight;

			if (height.Equals(0))
				return;

			// With Count at zero this is positive infinity; the loop below then has nothing to
			// resize.
			var newHeight = height / Count;
			// Graphs never shrink below the configured height while a container exists; the
			// container scrolls instead. With no container the smaller height is kept.
			if (newHeight < tgHeight)
			{
				//force the height since scrollchanged event could re-occur before timer is done ticking
				if (_container != null)
				{
					newHeight = tgHeight;
					_container.CanContentScroll = true;
					_container.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
				}
			}
			else if (_container != null)
			{
				//stop scrollbar from showing up after time graphs have been resized to fit larger window
				_container.CanContentScroll = false;
				_container.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
			}

			// Every add, remove or move reaches here and redraws all graphs.
			foreach (var timegraph in this)
			{
				timegraph.Height = newHeight;
				timegraph.SelectMenuItem();
			}
		}

		#endregion

		#region Event responders

		/// <summary>
		/// Updates dimensions of timegraph renderings as the user window size changes
		/// </summary>
		private void _itemsControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			FindAssistant();
		}

		private void SymbolQueue_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			FindAssistant();
		}

		private void _container_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			FindAssistant();
		}

		#endregion
	}
}
