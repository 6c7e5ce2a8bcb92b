/*
 * A WPF user control that lists hop rows in a GridView whose columns are built once, on the first
 * Loaded event, from the column definitions passed to Initialize. Initialize must run first: it
 * wires the settings, the shared row collection and the row context menu, then appends a loading
 * row that stays last, and AddHopRow inserts every new row just before it. SaveGrid is the central
 * layout step: it spreads spare viewport width over sizable columns and copies each column's width
 * and visibility back to its definition, with _isResizingColumns blocking re-entry during bulk
 * changes. Changes to the graph column's width recompute the critical, warn and green rectangles
 * drawn in the latency graph header. Several public methods first check the dispatcher and re-post
 * themselves to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Markup;
using System.Windows.Threading;
using ActiproSoftware.Windows.Controls.DataGrid;
using CoreLib;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;
using IxdaRex;
using IxdaRex.WPF;
using Seldevel.ViewModel;

namespace IxdaRex
{
	public partial class ImageStream : UserControl, WindowProvider
	{
		/// <summary>
		/// Header context menu; positions 0 and 1 hold the reset item and separator added on load,
		/// and everything after them is rebuilt each time the menu opens.
		/// </summary>
		private ContextMenu _columnMenu = new ContextMenu();
		/// <summary>
		/// Every column created on load, in definition order, whether shown or not; that order
		/// decides where a re-shown column is inserted back into gridView.Columns.
		/// </summary>
		private List<PackageSerializer> _gridColumns = new List<PackageSerializer>();
		private DisplaySettings _displaySettings;
		private GeneralSettings _generalSettings;

		/// <summary>
		/// Definitions enumerated on load to build the columns; the position of each one is also
		/// the indexer key its plain-text cells bind to.
		/// </summary>
		public BitmapTable _visContent;

		/// <summary>
		/// Latency mapped to the full width of the graph column; SetGraphMaxLatency only recomputes
		/// when the new value differs.
		/// </summary>
		public Single _graphMaxLatency;

		public GridViewColumn _graphColumn;

		/// <summary>
		/// Height comes from ServerToken.nm; X and Width are filled by _refreshLatencyGraphDrawer
		/// from the graph column's width and the latency thresholds.
		/// </summary>
		public Rect _greenRect = new Rect(0, 0, 0, ServerToken.nm);
		public Rect _warnRect = new Rect(0, 0, 0, ServerToken.nm);
		public Rect _critRect = new Rect(0, 0, 0, ServerToken.nm);

		/// <summary>
		/// Default column definitions read by the reset menu item to restore widths and visibility.
		/// </summary>
		private BitmapTable _headerBitmaps;
		/// <summary>
		/// WPF can raise Loaded more than once for the same control, so this flag stops menu items
		/// and columns from being added twice.
		/// </summary>
		private bool _loaded;

		private ServerEventArgs _summaryEvents;
		/// <summary>
		/// Last row of _hopRows, added by Initialize; it carries the focus and target-count labels
		/// and the final destination.
		/// </summary>
		private ReferenceToken _loadingRow;
		private ConnectionDictionary _latencyGraphDrawer;
		private SymbolQueue _registry;
		public HopRowHandler IconDoubleClicked;
		private ScrollViewer listScrollViewer;
		private ObservableCollection<HopRow> _hopRows;
		private TextBlock _focusLabel;
		private TextBlock _finalRowTargetCountLabel;
		private Typeface _typeFace;

		public event Action<ICollector, IHost> ReResolveDnsRequest;
		public event DockingPaneEventArgs RenameRequest;

		public event System.EventHandler<MouseButtonEventArgs> IPColumnClicked;

		/// <summary>
		/// True while columns are being changed in bulk; SaveGrid returns at once while it is set,
		/// so width and visibility handlers fired during the bulk change do not re-layout part way
		/// through.
		/// </summary>
		private bool _isResizingColumns;


		private HistoryHelper _registryScope;

		public event System.Action<HopRow> HopRowAdded;
		private const Int32 CELL_PADDING_ALLOWANCE_PER_SIDE = 2;

		
		public ImageStream()
		{
			this.InitializeComponent();
		}
		public bool ForSummary { get; set; }
		public event Action<GridViewColumn> ColumnsSizeChanged;

		

		public Int32 HopRowCount
		{
			get
			{
                
				return (_hopRows == null) ? 0 : _hopRows.Count;
			}
		}

		public List<PackageSerializer>  GridColumns
		{
			get
			{
				return _gridColumns;
			}
			private set
			{
				_gridColumns = value;
			}
		}

		/// <summary>
		/// Completed at the end of the first Loaded, after the columns exist, so callers can await
		/// column construction before applying layouts.
		/// </summary>
		readonly TaskCompletionSource<Object> _userControlLoadedTcs = new TaskCompletionSource<Object>();
		public Task UserControlLoaded
		{
			get
			{
				return _userControlLoadedTcs.Task;
			}
		}

		#region "Column menus, sizing, etc."
		/// <summary>
		/// Rebuilds the column list in the menu on every open, so the check marks match current
		/// visibility.
		/// </summary>
		private void _columnMenu_Opened(object sender, RoutedEventArgs e)
		{
			var _self = this;
			//get column associated with this columnMenu
			GridViewColumnHeader  columnHeader;
			columnHeader = ((dynamic)sender).Placement as GridViewColumnHeader;

			var ColumnDef = _self.GridColumns.FirstOrDefault(col => col.Header == columnHeader);

			// Drops the column items from the previous open while keeping the reset item and
			// separator.
			while (_columnMenu.Items.Count>2)
			{
				_columnMenu.Items.RemoveAt(2);
			}


			foreach (var col in _self.GridColumns)
			{
				var mgcol = new {
					col = col
				};

				var newcolitem = new MenuItem {};

				newcolitem.Header = mgcol.col.Definition.MenuCaption;
				newcolitem.IsCheckable = true;

                // the magneto column is only offered when magneto is enabled
                if (mgcol.col.Name == "Magneto")
                {
					newcolitem.Visibility = IxdaRex.WPF.MainWindow.Instance.IsMagnetoEnabled ? Visibility.Visible : Visibility.Collapsed;
				}

				// A shown column gets a checked item, bold for the column the menu was opened on;
				// clicking it hides the column.
				if (mgcol.col.Visible) {
					
						newcolitem.IsChecked = true;

					if (mgcol.col == ColumnDef) {
						newcolitem.FontWeight = FontWeights.UltraBold;
					}

					newcolitem.Click += (object tsender, RoutedEventArgs te) => {
						newcolitem.IsChecked = false;
						mgcol.col.Visible = false;
					}
					;
					
				} else {
					newcolitem.IsChecked = false;
				  
					// Re-inserts a hidden column one place after the nearest earlier definition
					// that is in the grid. Example: definitions A, B, C, D with A at grid 0, B
					// hidden and C at grid 1; for D the loop sets index to 1 at A, skips B because
					// IndexOf gives -1, sets 2 at C, then stops, so D goes in at 2.
					newcolitem.Click += (object tsender, RoutedEventArgs te) => {
						newcolitem.IsChecked = true; 
						if (!mgcol.col.Visible) {
							var index = 0;
						   foreach (var datacol in _self.GridColumns) {
								if (datacol == mgcol.col) {
									break;
								}

								var realindex = _self.gridView.Columns.IndexOf(datacol);
								if (realindex >= 0) {
									index =  realindex+ 1;
								}
							}
							mgcol.col.InsertToPosition(index) ;
						}
					}
					;
				}

				_columnMenu.Items.Add(newcolitem);
			}


		}

		/// <summary>
		/// Restores default widths and visibility from _headerBitmaps after emptying the grid. The
		/// flag suppresses per-column SaveGrid calls, and one SaveGrid runs at the end.
		/// </summary>
		private void ResetColumnsItem_Click(object sender, RoutedEventArgs e)
		{
			_isResizingColumns = true;
			gridView.Columns.Clear();

			foreach (var def in (_headerBitmaps.AsEnumerable()).Reverse())
			{
				var bitmaxchange = new {
					def = def
				};
				var col = GridColumns.FirstOrDefault(
					   colelement => colelement.Definition.Name == bitmaxchange.def.Name);

				col.Width = bitmaxchange.def.NavigateControl;
				col.Visible = bitmaxchange.def.Visible;
			}

			_isResizingColumns = false;
			SaveGrid();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (_loaded)
			{
				return;
			}
			_loaded = true;

			if (listScrollViewer == null)
			{
				// SaveGrid does nothing until this scroll viewer from the list's template is
				// found, because it needs the viewport width.
				listScrollViewer = ContextLoader.GetChildOfType<ScrollViewer>(list);
			}

			gridView.ColumnHeaderContextMenu = _columnMenu;

			var resetColumnsItem = new MenuItem();
			resetColumnsItem.Header = "";
			resetColumnsItem.Click += ResetColumnsItem_Click;
			_columnMenu.Items.Add(resetColumnsItem);
			_columnMenu.Items.Add(new Separator());
			_columnMenu.Opened += _columnMenu_Opened;

			// Columns are built only once and never in the designer.
			if (GridColumns.Count == 0 && !DesignerProperties.GetIsInDesignMode(this))
			{
				// Maps the default and x XAML namespaces so the DataTemplate string in the
				// fallback branch parses without its own declarations.
				var parserContext = new ParserContext();
				parserContext.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
				parserContext.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
				parserContext.XmlnsDictionary.Add("local", "clr-namespace:IxdaRex;assembly=IxdaRex");

				int columnIndex = 0;
				foreach (ColumnDef def in _visContent)
				{
					var column = new PackageSerializer(gridView.Columns, def);
					column.Visible = def.Visible;

					var header = (GridViewColumnHeader)column.Header;
					// Header width changes go to OnColumnWidthChanged; the lambda captures this
					// iteration's column.
					header.SizeChanged += (object hsender, SizeChangedEventArgs args) =>
					{
						if (args.WidthChanged)
						{
							OnColumnWidthChanged(column);
						}
					};

					// The graph column's header content becomes a Grid that ConnectionDictionary
					// draws into, given this control and the column to track.
					if (def is MenuLoader)
					{
						_graphColumn = column;
						column.CellTemplate = (DataTemplate)this.FindResource("GraphCell");

						header.HorizontalContentAlignment = HorizontalAlignment.Stretch;
						var headerGrid = new Grid();
						header.Content = headerGrid;

						var caption = new TextBlock();
						caption.Text = "";
						caption.HorizontalAlignment = HorizontalAlignment.Center;
						headerGrid.Children.Add(caption);

						header.Margin = new Thickness(0, 0, 0, -2);
						header.Padding = new Thickness(0);
						_latencyGraphDrawer = new ConnectionDictionary(headerGrid, this, _graphColumn);
						header.HorizontalAlignment = HorizontalAlignment.Stretch;
					}
					else if (def is NetworkTree)
					{
						if (!ForSummary)
						{
							column.CellTemplate = (DataTemplate)this.FindResource("HostCell");
						}
						else
						{
							column.CellTemplate = (DataTemplate)this.FindResource("HostCell");
						}
					}
					else if (def is MenuSite)
					{
						column.CellTemplate = (DataTemplate)this.FindResource("HopCell");
					}
					else if (def is DriveSerializer)
					{
						if (!ForSummary)
						{
							column.CellTemplate = (DataTemplate)this.FindResource("IPCell");
						}
						else
						{
							column.CellTemplate = (DataTemplate)this.FindResource("IPCell");
						}
					}
					else
					{
						// Plain columns default to left alignment; only Right and Center
						// alignments in the definition change it.
						string alignment = "Left";
						if (def.Align == DiskDictionary.Right)
						{
							alignment = "Right";
						}
						else if (def.Align == DiskDictionary.Center)
						{
							alignment = "Center";
						}

						// Binds the TextBlock to the row indexer at the definition's position, not
						// its grid position; the fourth definition, for example, yields
						// Text="{Binding [3]}". The doubled braces are string.Format escapes for
						// literal braces.
						column.CellTemplate = (DataTemplate)XamlReader.Parse(string.Format("<DataTemplate><TextBlock TextAlignment=\"{0}\" Text=\"{{Binding [{1}]}}\" /></DataTemplate>", alignment, columnIndex), parserContext);
						// Lets the definition measure text through MeasureText below.
						def.TextMeasurer = this;
					}

					GridColumns.Add(column);
					columnIndex++;
				}

				// Subscribing only after all columns exist means the Visible assignments made
				// while building them do not trigger SaveGrid.
				foreach (var column in GridColumns)
				{
					column.VisibilityChanged += Column_VisibleChanged;
				}
			}

			SaveGrid();
			list.SizeChanged += list_SizeChanged;
			// TrySetResult tolerates a repeat, unlike SetResult.
			_userControlLoadedTcs.TrySetResult(null);
		}

		/// <summary>
		/// Width of the text in the list's font plus two pixels per side; text 40 pixels wide
		/// returns 44.
		/// </summary>
		public float MeasureText(ColumnDef columnDef, string text)
		{
			var ft = new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, new Typeface(list.FontFamily, list.FontStyle, list.FontWeight, list.FontStretch), list.FontSize, System.Windows.Media.Brushes.Black);
			return (float)(ft.Width + CELL_PADDING_ALLOWANCE_PER_SIDE * 2);
		}

		public void IPColumnMouseDown(object sender, MouseButtonEventArgs e)
		{
			IPColumnClicked?.Invoke(sender, e);
		}

		/// <summary>
		/// Returns the empty string for a column that is not one of GridColumns.
		/// </summary>
		public string GetColumnName(GridViewColumn column)
		{
			var col = GridColumns.FirstOrDefault(c => c == column);
			if (col != null)
			{
				return col.Name;
			}
			return string.Empty;
		}

		/// <summary>
		/// Produces one state per GridColumns entry with its grid position, width and definition
		/// name; a column absent from the grid gets index -1. Off the UI thread it runs
		/// synchronously through Dispatcher.Invoke.
		/// </summary>
		public SelectionDictionary GetColumnLayout()
		{
			if (!this.Dispatcher.CheckAccess())
			{
				return this.Dispatcher.Invoke(new Func<SelectionDictionary>(GetColumnLayout));
			}

			return new SelectionDictionary(GridColumns
				.Select(col => ToIndexedColumn(col))
				.Select(indexed => new ColumnDisplayState { Index = indexed.index, Width = indexed.col.Width, ColDefName = indexed.col.Definition.Name })
				.ToList());
		}

		/// <summary>
		/// Reverses GetColumnLayout: a non-negative index adds the column and moves it into place,
		/// a negative index removes it. A null layout is ignored, and names that match no
		/// definition are skipped.
		/// </summary>
		public void ApplyColumnLayout(SelectionDictionary layout)
		{
			if (layout == null)
			{
				return;
			}

			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.Invoke(() => ApplyColumnLayout(layout));
				return;
			}

			_isResizingColumns = true;
			// States are applied in ascending Index order, so each Move targets a slot the earlier
			// ones have already filled. Moves only happen for Index values of 0 or above and within
			// the current column count.
			foreach (var state in layout.OrderBy(s => s.Index))
			{
				var col = GridColumns.FirstOrDefault(c => c.Definition.Name == state.ColDefName);
				if (col == null)
				{
					continue;
				}

				if (state.Index >= 0 && !gridView.Columns.Contains(col))
				{
					gridView.Columns.Add(col);
				}
				else if (state.Index < 0 && gridView.Columns.Contains(col))
				{
					gridView.Columns.Remove(col);
				}

				// Indexes at or beyond the current column count leave the column where Add put it,
				// at the end.
				if (state.Index >= 0 && state.Index < gridView.Columns.Count)
				{
					gridView.Columns.Move(gridView.Columns.IndexOf(col), state.Index);
				}

				col.Width = state.Width;
			}
			_isResizingColumns = false;
			SaveGrid();
		}

		/// <summary>
		/// Fills the viewport by sharing the leftover width among sizable columns to the right of
		/// resizedColumn, or across the grid when none is given, then copies visibility and width
		/// back into each definition.
		/// </summary>
		private void SaveGrid(GridViewColumn resizedColumn = null)
		{
			if (listScrollViewer == null)
			{
				return;
			}
			if (_isResizingColumns)
			{
				return;
			}
			_isResizingColumns = true;

			double availableWidth = listScrollViewer.ViewportWidth - 2;

			var resizedCol = GridColumns.FirstOrDefault(c => c == resizedColumn);
			// A user drag below the column's minimum is snapped back to MinWidth before the
			// leftover width is measured.
			if (resizedCol != null && resizedColumn.ActualWidth < resizedCol.MinWidth)
			{
				resizedColumn.Width = resizedCol.MinWidth;
			}

			// Viewport width less the sum of actual column widths; it is negative when the columns
			// overflow.
			double remainingWidth = gridView.Columns.Aggregate(availableWidth, (width, c) => width - c.ActualWidth);
			int startIndex = (resizedColumn == null) ? 0 : gridView.Columns.IndexOf(resizedColumn);

			var sizableColumns = new List<GridViewColumn>();
			// Walks from the right edge down to, but not including, startIndex, so the resized
			// column and those to its left keep their widths; with no resized column the first
			// grid column is also left out.
			for (int i = gridView.Columns.Count - 1; i > startIndex; i--)
			{
				var col = gridView.Columns[i] as PackageSerializer;
				if (col != null && col.Definition.SizeAbility > 0f)
				{
					sizableColumns.Add(col);
				}
			}

			if (sizableColumns.Count > 0)
			{
				// Example: 60 pixels left over and three sizable columns adds 20 to each; a
				// negative share shrinks them, but never below 25 pixels.
				double share = remainingWidth / sizableColumns.Count;
				foreach (var col in sizableColumns)
				{
					col.Width = Math.Max(25, col.ActualWidth + share);
				}
			}

			// Cleared before the write-back loop, which only touches definitions.
			_isResizingColumns = false;

			// NavigateControl is where the definition keeps the width restored by the reset item.
			foreach (var col in GridColumns)
			{
				if (col.Visible != col.Definition.Visible)
				{
					col.Definition.Visible = col.Visible;
				}
				if (col.Width != col.Definition.NavigateControl)
				{
					col.Definition.NavigateControl = (float)col.Width;
				}

				// For definitions of type GroupEventArgs with aou set, every row is told to raise
				// change notifications so its cells re-read values for the new layout.
				var resizeAware = col.Definition as GroupEventArgs;
				if (resizeAware != null && resizeAware.aou)
				{
					foreach (var hopRow in _hopRows)
					{
						hopRow.FireChangeNotifications();
					}
				}
			}
		}

		/// <summary>
		/// Does nothing until the graph column exists, because _latencyGraphDrawer is created with
		/// it; only after that do width changes re-layout the grid, redraw the threshold boxes and
		/// resize the per-row graphs before raising ColumnsSizeChanged.
		/// </summary>
		private void OnColumnWidthChanged(GridViewColumn column)
		{
			if (_latencyGraphDrawer == null)
			{
				return;
			}
			SaveGrid(column);
			_refreshLatencyGraphDrawer();
			_latencyGraphDrawer.QuoteDrive(_graphMaxLatency);
			ResizeHopGraphs();
			ColumnsSizeChanged?.Invoke(column);
		}

		/// <summary>
		/// Keeps each row's graph as wide as the graph column; rows without a graph are skipped.
		/// </summary>
		private void ResizeHopGraphs()
		{
			foreach (var hopRow in _hopRows)
			{
				if (_graphColumn != null && hopRow.HopGraph != null)
				{
					hopRow.HopGraph.Width = _graphColumn.ActualWidth;
				}
			}
		}

		private void Column_VisibleChanged(PackageSerializer column)
		{
			SaveGrid();
		}

		/// <summary>
		/// Only width changes matter; the re-layout is queued on the dispatcher at DataBind
		/// priority instead of running inside the size-change handler.
		/// </summary>
		private void list_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.WidthChanged)
			{
				this.Dispatcher.BeginInvoke(new Action(ResizeColumnsToFit), DispatcherPriority.DataBind);
			}
		}

		private void ResizeColumnsToFit()
		{
			SaveGrid();
		}

		/// <summary>
		/// Pairs a column with its current grid position, which is -1 when the column is not in the
		/// grid.
		/// </summary>
		private BookmarkContext<PackageSerializer, int> ToIndexedColumn(PackageSerializer column)
		{
			return new BookmarkContext<PackageSerializer, int>(column, gridView.Columns.IndexOf(column));
		}
		#endregion

		/// <summary>
		/// Shows the Magneto column only when the main window reports Magneto enabled; off the UI
		/// thread the call is posted asynchronously and returns at once.
		/// </summary>
		public void UpdateMagnetoColumnVisibility()
		{

			if (! this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new Action(UpdateMagnetoColumnVisibility), DispatcherPriority.Normal);
				return;
			}
            var mgCol = GridColumns.Find(x => x.Name  == "Magneto");
            if (null != mgCol)
            {
                mgCol.Visible = IxdaRex.WPF.MainWindow.Instance.IsMagnetoEnabled;
            }
        }

		/// <summary>
		/// Same effect, but asks the server for the flag. Being async void, callers cannot await
		/// it, and exceptions are passed to the main window's handler.
		/// </summary>
		public async void RefreshMagnetoColumnVisibility()
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new Action(RefreshMagnetoColumnVisibility), DispatcherPriority.Normal);
				return;
			}

			try
			{
				var mgCol = GridColumns.FirstOrDefault(x => x.Name == "Magneto");
				bool isEnabled = await IxdaRex.WPF.MainWindow.Instance.PingServer.IsMagnetoEnabledAsync();
				if (mgCol != null)
				{
					mgCol.Visible = isEnabled;
				}
			}
			catch (Exception ex)
			{
				IxdaRex.WPF.MainWindow.ExceptionHandler.FindAssistant(ex);
			}
		}

		/// <summary>
		/// The graph drawer is null before the graph column is built, hence the null-conditional
		/// call.
		/// </summary>
		public void SetGraphMaxLatency(float maxLatency)
		{
			if (_graphMaxLatency == maxLatency)
			{
				return;
			}
			_graphMaxLatency = maxLatency;
			_refreshLatencyGraphDrawer();
			_latencyGraphDrawer?.QuoteDrive(maxLatency);
		}

		/// <summary>
		/// The loading row is of type ReferenceToken, so selecting it counts as no selection.
		/// </summary>
		public HopRow GetSelectedHopRow()
		{
			if (list.SelectedItem is ReferenceToken)
			{
				return null;
			}
			return (list.SelectedItem as HopRow);
		}

		public GridViewColumnCollection _getColumns()
		{
            var gv = list.View as GridView;
			if (gv == null)
			{
				return null;
			}
			return gv.Columns;
		}

		/// <summary>
		/// Matches both collector ID and host ID; rows without a collector or host never match.
		/// </summary>
		public HopRow FindHopRow(int hostID, string collectorID)
		{
			return _hopRows.FirstOrDefault(
				(hr) =>  (hr.Collector?.CollectorID == collectorID) &&
			(hr.Host != null) && (hr.Host.HostID == hostID));
		}

		public HopRow FindHopRow(IHost host)
		{
			return _hopRows.FirstOrDefault(hr => hr.Host == host);
		}

		#region Generate lables, colors, etc.
		/// <summary>
		/// Hooks up the settings, rows and context menus for this grid
		/// </summary>
		public void Initialize(DisplaySettings displaySettings, GeneralSettings generalSettings, ObservableCollection<HopRow> hopRows, SymbolQueue registry, BitmapTable visHeadersColumns, BitmapTable headerBitmaps, ContextMenu columnMenu, bool isSummary, ServerEventArgs summaryEvents = null)
		{
			// Must run before the control is used: every other method reads these settings, the
			// shared row collection or the loading row set up here.
			_headerBitmaps = headerBitmaps;
			_displaySettings = displaySettings;
			_displaySettings.Changed += _displaySettings_Changed;

			_generalSettings = generalSettings;
			_generalSettings.Changed += _generalSettings_Changed;

			this._hopRows = hopRows;

			this.ForSummary = isSummary;
            _hopRows.CollectionChanged += _hopRows_CollectionChanged;

            // Summary grids allow multi-selection and hand the row collection to the summary
            // events object.
            if (this.ForSummary)
            {
                _summaryEvents = summaryEvents;
				this._summaryEvents?.PublishGroup(_hopRows);
				this.list.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
			}
            else
            {
                this.list.SelectionMode = System.Windows.Controls.SelectionMode.Single;
            }

			_visContent = visHeadersColumns;
            _registry = registry;

            // reset registry scope
            _registryScope = new HistoryHelper(columnMenu, GetSelectedHopRow);
			// Requests from the row context menu are forwarded through this control's own events.
			_registryScope.RunDnsNameLookup += _regMan_ReResolveDnsRequest;
			_registryScope.SearchDatabaseForHost += _regMan_RenameRequest;

			// Every row container gets the columnMenu argument as its context menu, which is
			// separate from _columnMenu on the headers, and the scope decides what opens.
			var presenterSetter = new Setter() { Property = ContextMenuProperty, Value = columnMenu };

			this.list.ItemContainerStyle.Setters.Add(presenterSetter);
			this.list.ItemContainerStyle.Setters.Add(new EventSetter() { Event = ContextMenuOpeningEvent, Handler = new ContextMenuEventHandler(_registryScope.ContextMenuOpening) });


			var lv = this.list.View as GridView;
			// When the list's view is not a GridView, setup stops here, so no items source and no
			// loading row are set.
			if (lv == null || lv.Columns == null)
			{
				return;
			}

			this.list.ItemsSource = this._hopRows;

			_loadingRow = new ReferenceToken(null, _displaySettings, this);

			// Added last so AddHopRow can always insert at Count - 1 and keep it at the bottom.
			_hopRows.Add(_loadingRow);
			UpdateMagnetoColumnVisibility();
		}

		/// <summary>
		/// Clears the loading row's labels and destination, then rechecks whether the labels fit.
		/// </summary>
		public void ResetLoadingRow()
		{
			if (_loadingRow != null)
			{
				_loadingRow.TargetCountLabel = string.Empty;
				_loadingRow.FocusLabel = string.Empty;
				_loadingRow.FinalDestinationReached = false;
				_loadingRow.PublishGroup(null);
				this.UpdateLabelVisibility(_focusLabel);
				this.UpdateLabelVisibility(_finalRowTargetCountLabel);
				UpdateMagnetoColumnVisibility();
			}
		}

		#region Color and drawing stuff for the graph column

		/// <summary>
		/// Recolours every row and recomputes the threshold rectangles, since the warn and critical
		/// levels come from the display settings.
		/// </summary>
		private void _displaySettings_Changed(DisplaySettings sender)
		{
			foreach (var hopRow in _hopRows)
			{
				hopRow.SetHopColor();
			}

			if (_latencyGraphDrawer != null)
			{
				_refreshLatencyGraphDrawer();
				_latencyGraphDrawer.InvalidateVisual();
			}
		}

		private void _generalSettings_Changed(GeneralSettings sender)
		{

			if (_latencyGraphDrawer != null)
			{
				_latencyGraphDrawer.InvalidateVisual();
			}
		}


		/// <summary>
		/// Raises IconDoubleClicked only for a real row whose host is not empty.
		/// </summary>
		protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
		{

			HopRow SelectedHopRow = this.GetSelectedHopRow();

			if (SelectedHopRow != null && IconDoubleClicked != null)
			{
				if (!SelectedHopRow.Host.IsEmpty())
				{
					IconDoubleClicked(SelectedHopRow);
				}

			}

		}

		#endregion
		#endregion
		#region "Network Map"

		#region "Sync with Network Map"
		/// <summary>
		/// Updates the graph highlights, then passes the selected row's collector and host IDs to
		/// the registry, but only when the collector ID is non-empty.
		/// </summary>
		private void OnMouseButtonUp(object sender, MouseEventArgs e)
		{
			UpdateGraphVMs();

			var item = GetSelectedHopRow();
			if (item == null)
			{
				return;
			}

			var cid = item.Collector.CollectorID;
			if (!string.IsNullOrEmpty(cid))
			{
				_registry.ClearMenuItem(item.Collector.CollectorID, item.Host.HostID);
			}
        }

        #endregion


        #region other UI interactions

		private void UpdateGraphVMs()
		{
			// Selected rows with an empty host are ignored.
			var selectedRows = list.SelectedItems.Cast<HopRow>().Where(hr => !hr.Host.IsEmpty()).ToList();

			// First clears the highlight on each graph whose host is no longer selected, then
			// highlights the graph for each selected host that the registry returns.
			foreach (var graph in _registry)
			{
				if (!selectedRows.Any(hr => hr.Host == graph.GraphVM.Host))
				{
					graph.GraphVM.IsHighlighted = false;
				}
			}

			foreach (var hopRow in selectedRows)
			{
				var graph = _registry.AllocateFile(hopRow.Host);
				if (graph != null)
				{
					graph.GraphVM.IsHighlighted = true;
				}
			}
        }
        #endregion

        private void list_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			SyncSummarySelection();
			UpdateGraphVMs();
		}

		/// <summary>
		/// Only for summary grids with exactly one selected row: finds the combo item whose
		/// sentinel UniqueID equals the row's collector SentinelID and selects it in the summary
		/// window's host combo box.
		/// </summary>
		private void SyncSummarySelection()
		{
			if (!ForSummary)
			{
				return;
			}


			if (IxdaRex.WPF.MainWindow.Instance.comboBoxItems.Count == 2) { return; }

			if (list.SelectedItems.Count >= 2 ||list.SelectedItems.Count == 0)
			{
				return;
			}

			string sentinel = (list.SelectedItem as HopRow)?.Collector?.SentinelID;

			var sentinelItem = IxdaRex.WPF.MainWindow.Instance.comboBoxItems.FirstOrDefault(psn => psn.SentinelInfo?.UniqueID == sentinel);
			if (sentinelItem == null)
			{
				return;
			}

			var summaryWindow = IxdaRex.WPF.MainWindow.Instance.GetSummaryWindow();

			var selIndex = summaryWindow?.controlPanel.TestHostComboBox.Items.IndexOf(sentinelItem) ?? default(int?);
			if (selIndex.HasValue)
				IxdaRex.WPF.MainWindow.Instance.GetSummaryWindow().controlPanel.TestHostComboBox.SelectedItem = IxdaRex.WPF.MainWindow.Instance.GetSummaryWindow().controlPanel.TestHostComboBox.Items[selIndex.Value];
		}

        private void Header_Click(object sender, RoutedEventArgs e)
        {
			_summaryEvents?.DisableDatabase(sender, e);
			return;
		}

        public void ClearSelection()
        {
            this.list.SelectedIndex = -1;
        }

        #endregion

        /// <summary>
        /// For a row with a non-empty host, returns the existing row with the same host and
        /// collector IDs instead of adding a duplicate. Summary grids take display settings from
        /// the row collector's own client configuration.
        /// </summary>
        public HopRow AddHopRow(DirectoryStack traceRow, bool refreshSummary, bool updateMaxLatency)
		{
			if (!traceRow.Host.IsEmpty())
			{
				var oldRow = _hopRows.FirstOrDefault(hopRow => hopRow != _loadingRow &&
					hopRow.TraceGraphRow?.Host.HostID == traceRow.Host.HostID &&
					hopRow.TraceGraphRow?.Collector.CollectorID == traceRow.Collector.CollectorID);
				if (oldRow != null)
				{
					return oldRow;
				}
			}

			var dispSettings = ForSummary ?
							IxdaRex.WPF.MainWindow.Settings.GetClientConfiguration(traceRow.Collector.GetConfigurationID()).DisplaySettings :
							_displaySettings;

			var newRow = new HopRow(traceRow, dispSettings, this);

			// Example: with rows [A, loading], Count is 2, so inserting at 1 gives [A, new,
			// loading].
			_hopRows.Insert(_hopRows.Count - 1, newRow);

            if (refreshSummary)
			{
				RefreshSummary();
			}

			ResizeHopGraphs();

			if (updateMaxLatency)
			{
				SetGraphMaxLatency(traceRow.RouteMaxLatency);
			}

			HopRowAdded?.Invoke(newRow);

			return newRow;
		}

		public void RefreshSummary() {
			_summaryEvents?.QuoteDrive();
		}

		/// <summary>
		/// Computes the critical and warn boxes from the graph column's width. The green box spans
		/// from 0 to the warn box's left edge, and is left unchanged when that edge is at 0.
		/// </summary>
		private void _refreshLatencyGraphDrawer()
		{
			if(_graphColumn != null)
			{
				var graphWidthInPixels = _graphColumn.ActualWidth;

				_drawGraphBox(ref _critRect, _displaySettings.LatencyLevelCritical, 0.0f, _graphMaxLatency, graphWidthInPixels);
				_drawGraphBox(ref _warnRect, _displaySettings.LatencyLevelWarn, 0.0f, _graphMaxLatency, graphWidthInPixels);
			}	

			if (_warnRect.X > 0.0)
			{
				_greenRect.X = 0.0;
				_greenRect.Width = _warnRect.X;
			}
		}

		/// <summary>
		/// Places a box on the right of the graph, from a threshold's position up to the maximum.
		/// Example: threshold 200, bottom 0, maximum 400 and width 300 gives (1 - 200/400) * 300 =
		/// 150, so Width is 150 and X is 150. A threshold above the maximum gives Width 0 and X at
		/// the right edge.
		/// </summary>
		private void _drawGraphBox(ref Rect rect, double graphTopLatency, float graphBottomLatency, float graphMaxLatency, double graphWidthInPixels)
		{
			double warnLogValue = graphTopLatency - graphBottomLatency;
			float maxLogValue = graphMaxLatency - graphBottomLatency;
			double maxDiscreteLatency = 0;

			if (warnLogValue <= maxLogValue)
			{
				maxDiscreteLatency = (1 - warnLogValue / maxLogValue) * graphWidthInPixels;
				if (maxDiscreteLatency < 0)
				{
					maxDiscreteLatency = 0;
				}
			}

			rect.Width = maxDiscreteLatency;
			rect.X = graphWidthInPixels - rect.Width;
		}

		/// <summary>
		/// Clears the selection first, then selects the row matching the collector and host IDs and
		/// scrolls to its position in the collection.
		/// </summary>
		public void SelectDeviceAPING(string route, int processID)
		{
			if (! Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(() => SelectDeviceAPING(route, processID)), DispatcherPriority.Normal);
				return;
			}

			list.SelectedItem = null;
			var destRow = _hopRows.FirstOrDefault(graph => (graph?.Collector?.CollectorID == route) && (graph?.Host?.HostID == processID));
			list.SelectedItem = destRow;
			if (listScrollViewer != null)
				listScrollViewer.ScrollToVerticalOffset(_hopRows.IndexOf(destRow));
		}
		#region Finish the UI for the last row

		/// <summary>
		/// The final-row labels are captured from their SizeChanged events, so
		/// UpdateLabelVisibility has nothing to check until these have fired.
		/// </summary>
		private void finalRowTargetCountLabel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			_finalRowTargetCountLabel = ((TextBlock)(sender));
			UpdateLabelVisibility(_finalRowTargetCountLabel);
		}

		private void finalRowFocusLabel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			_focusLabel = ((TextBlock)(sender));
			UpdateLabelVisibility(_focusLabel);
		}

		public void SetFinalDestination(DirectoryStack lastHop)
		{
			if (_loadingRow == null)
			{
				return;
			}
			_loadingRow.PublishGroup(lastHop);
			_loadingRow.FinalDestinationReached = true;
		}

		public void SetFocusLabel(string result)
		{
			if (_loadingRow != null)
			{
				_loadingRow.FocusLabel = result;
				UpdateLabelVisibility(_focusLabel);
			}
		}

		public void SetTargetCountLabel(string perfEstimate)
		{
			if (_loadingRow != null)
			{
				_loadingRow.TargetCountLabel = perfEstimate;
				UpdateLabelVisibility(_finalRowTargetCountLabel);
			}
		}

		/// <summary>
		/// Yields one configuration ID and settings callback per row; the ID is null for rows
		/// without a collector, and the result is null before Initialize.
		/// </summary>
		public IEnumerable<(String, Action<DisplaySettings>)> GetSettingsUpdaters() => _hopRows?.Select(x => (x.Collector?.GetConfigurationID(), new Action<DisplaySettings>(x.UpdateSettings)));

		/// <summary>
		/// Hides a label whose text is wider than its space; Hidden keeps the layout slot. The
		/// typeface is built from the first label checked and reused for later ones.
		/// </summary>
		private void UpdateLabelVisibility(TextBlock lbl)
		{
			if (lbl == null)
			{
				return;
			}

			var typeface = _typeFace ?? (_typeFace = new Typeface(lbl.FontFamily, lbl.FontStyle, lbl.FontWeight, lbl.FontStretch));

			FormattedText ft = new FormattedText(lbl.Text, System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.RightToLeft, typeface, lbl.FontSize, System.Windows.Media.Brushes.Black);
			lbl.Visibility = (ft.Width > lbl.ActualWidth) ? Visibility.Hidden : Visibility.Visible;
		}
		#endregion

		public void ScrollToBottom()
		{
			if (listScrollViewer != null)
			{
				listScrollViewer.ScrollToVerticalOffset(listScrollViewer.ScrollableHeight);
			}
		}

		/// <summary>
		/// The loading row is always present, so a count above 1 means at least one real hop row.
		/// </summary>
		private void _hopRows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_loadingRow != null)
			{
				_loadingRow.HasHopRows = _hopRows.Count > 1;
			}
		}

		/// <summary>
		/// Forwards the row menu's DNS re-resolve request to ReResolveDnsRequest subscribers.
		/// </summary>
		private void _regMan_ReResolveDnsRequest(ICollector collector, IHost host)
		{
			ReResolveDnsRequest?.Invoke(collector, host);
		}

		/// <summary>
		/// Forwards the row menu's rename request, with the new name, to RenameRequest subscribers.
		/// </summary>
		private void _regMan_RenameRequest(ICollector collector, IHost host, string name)
		{
			RenameRequest?.Invoke(collector, host, name);
		}


    }
}
