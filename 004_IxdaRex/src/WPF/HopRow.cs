/*
 * View model for one row of a hop list: it wraps a DirectoryStack, exposes its values for binding
 * and raises PropertyChanged through cached event args whenever a setter actually changes
 * something. Update is the refresh path: it swaps in the graph row, recomputes alert, colour and,
 * in summary grids, paused state, pushes the row into its ServerToken graph and re-announces the
 * Hop, IP, Name and IndexerName args. The icon visibilities are computed on read from HasAlert,
 * Paused, HasTimeGraph, IsFinalRow and ForSummary, so the setters of those flags also raise
 * notifications for the derived properties.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CoreLib;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace IxdaRex.WPF
{
	public class HopRow : INotifyPropertyChanged
	{
		DisplaySettings _settings;
		public BitmapTable ColumnDefs;
		private string _focusLabel = string.Empty;
		private string _targetCountLabel = string.Empty;
		private bool _isFinalRow,
			 _hasAlert,
			 _routeChanged,
			 _hasTimeGraph,
			 _paused;
		private Brush _hopColor = Brushes.LightGreen;
		private Visibility _hopCircleVisibility;

		/// <summary>
		/// Row backgrounds for the three latency levels chosen by SetHopColor.
		/// </summary>
		private static Brush
			 BackColorGood = ProcessStream.PublishGroup(CoreLib.MenuItemToken.colorInstance),
			 BackColorWarn = ProcessStream.PublishGroup(CoreLib.MenuItemToken.rootNode),
			 BackColorCrit = ProcessStream.PublishGroup(CoreLib.MenuItemToken.queryHandle);

		public DisplaySettings Settings
		{
			get { return _settings; }
		}

		public DirectoryStack TraceGraphRow { get; set; }

		public ServerToken HopGraph { get; set; }

		public int Hop { get; set; }

		public string IP
		{
			get { return TraceGraphRow?.IPString ?? string.Empty; }
		}

		public string Name
		{
			get { return TraceGraphRow?.Name ?? string.Empty; }
		}

		public string FocusLabel
		{
			get { return _focusLabel; }
			set
			{
				// Raises only when PcitureTable.PublishGroup reports the old and new text as
				// different.
				if (PcitureTable.PublishGroup(_focusLabel, value))
				{
					_focusLabel = value;
					OnPropertyChanged(FocusLabelPropertyChangedArgs);
				}
			}
		}

		public string TargetCountLabel
		{
			get { return _targetCountLabel; }
			set
			{
				if (PcitureTable.PublishGroup(_targetCountLabel, value))
				{
					_targetCountLabel = value;
					OnPropertyChanged(TargetCountPropertyChangedArgs);
				}
			}
		}

		public void TriggerIPPropertyChange()
		{
			OnPropertyChanged(IPPropertyChangedArgs);
		}

		public bool IsFinalRow
		{
			get { return _isFinalRow; }
			set
			{
				if (_isFinalRow != value)
				{
					_isFinalRow = value;
					OnPropertyChanged(IsFinalRowPropertyChangedArgs);
				}
			}
		}

		public Visibility HopCircleVisibility
		{
			get { return _hopCircleVisibility; }
			set
			{
				if (_hopCircleVisibility != value)
				{
					_hopCircleVisibility = value;
					OnPropertyChanged(HopCircleVisibilityPropertyChangedArgs);
				}
			}
		}

		public Brush HopColor
		{
			get { return _hopColor; }
			set
			{
				// Brushes are compared by reference, so another instance of the same colour still
				// raises.
				if (_hopColor != value)
				{
					_hopColor = value;
					OnPropertyChanged(HopColorPropertyChangedArgs);
				}
			}
		}

		public bool HasAlert
		{
			get { return _hasAlert; }
			set
			{
				// The four icon visibilities all read HasAlert, so each is re-announced along with
				// it.
				if (_hasAlert != value)
				{
					_hasAlert = value;
					OnPropertyChanged(HasAlertPropertyChangedArgs);
					OnPropertyChanged(AlertIconVisPropertyChangedArgs);
					OnPropertyChanged(PausedIconVisPropertyChangedArgs);
					OnPropertyChanged(ChartIconVisPropertyChangedArgs);
					OnPropertyChanged(ChartMiniIconVisPropertyChangedArgs);
				}
			}
		}

		public bool RouteChanged
		{
			get { return _routeChanged; }
			set
			{
				if (_routeChanged != value)
				{
					_routeChanged = value;
					OnPropertyChanged(HasAlertPropertyChangedArgs);
					OnPropertyChanged(AlertIconVisPropertyChangedArgs);
					OnPropertyChanged(PausedIconVisPropertyChangedArgs);
					OnPropertyChanged(ChartIconVisPropertyChangedArgs);
					OnPropertyChanged(ChartMiniIconVisPropertyChangedArgs);

					OnPropertyChanged(RouteChangedPropertyChangedArgs);
				}
			}
		}

		public bool HasTimeGraph
		{
			get { return _hasTimeGraph; }
			set
			{
				// Same notification set as RouteChanged; HasTimeGraph feeds both chart icon
				// getters.
				if (_hasTimeGraph != value)
				{
					_hasTimeGraph = value;
					OnPropertyChanged(HasAlertPropertyChangedArgs);
					OnPropertyChanged(AlertIconVisPropertyChangedArgs);
					OnPropertyChanged(PausedIconVisPropertyChangedArgs);
					OnPropertyChanged(ChartIconVisPropertyChangedArgs);
					OnPropertyChanged(ChartMiniIconVisPropertyChangedArgs);

					OnPropertyChanged(RouteChangedPropertyChangedArgs);
				}
			}
		}

		public bool Paused
		{
			get { return _paused; }
			set
			{
				if (_paused != value)
				{
					_paused = value;
					OnPropertyChanged(HasAlertPropertyChangedArgs);
					OnPropertyChanged(AlertIconVisPropertyChangedArgs);
					OnPropertyChanged(PausedIconVisPropertyChangedArgs);
					OnPropertyChanged(ChartIconVisPropertyChangedArgs);
					OnPropertyChanged(ChartMiniIconVisPropertyChangedArgs);

					OnPropertyChanged(RouteChangedPropertyChangedArgs);
				}
			}
		}

		public IHost Host
		{
			get { return TraceGraphRow?.Host; }
		}

		public ICollector Collector
		{
			get { return TraceGraphRow?.Collector; }
		}

		public Visibility AlertIconVis
		{
			get
			{
				// Visible only for an alert on a running, non-final row.
				if (Paused || !HasAlert || IsFinalRow)
				{
					return Visibility.Collapsed;
				}

				return Visibility.Visible;
			}
		}

		public Visibility PausedIconVis
		{
			get
			{
				// Visible only in a summary grid while paused.
				if(!ForSummary || !Paused)
				{
					return Visibility.Collapsed;
				}

				return Visibility.Visible;
			}
		}

		public Visibility ChartMiniIconVis
		{
			get
			{
				if (ForSummary)
				{
					// && binds tighter than ||: collapsed without a time graph, or when neither
					// paused nor alerting. Together with ChartIconVis, exactly one of the two
					// chart icons is visible whenever HasTimeGraph is true, in either grid kind.
					if (!HasTimeGraph || !Paused && !HasAlert)
						return Visibility.Collapsed;

					return Visibility.Visible;
				}

				// NOT SUMMARY

				if (!HasTimeGraph || !HasAlert)
				{
					return Visibility.Collapsed;
				}

				return Visibility.Visible;
			}
		}

		public Visibility ChartIconVis
		{
			get
			{
				if (ForSummary)
				{
					if (!HasTimeGraph || Paused || HasAlert)
						return Visibility.Collapsed;

					return Visibility.Visible;
				}

				// NOT SUMMARY

				if (!HasTimeGraph || HasAlert)
				{
					return Visibility.Collapsed;
				}

				return Visibility.Visible;
			}
		}

		/// <summary>
		/// True for a row that can show a time graph: it has a graph row with a host.
		/// </summary>
		public bool HasBitmaps()
		{
			return TraceGraphRow != null && !TraceGraphRow.Host.IsEmpty();
		}

		/// <summary>
		/// True for a target row: not the loading row, and with a collector.
		/// </summary>
		public bool CanStartTrace()
		{
			return AddinManagerSymbolDictionary.PublishGroup(this) == null && Collector != null;
		}

		/// <summary>
		/// HopGraph is created before Update so Update can already feed it, and _traceGrid is set
		/// before Update because ForSummary, read there, depends on it. The
		/// AddinManagerSymbolDictionary check runs while TraceGraphRow and _traceGrid are still
		/// null.
		/// </summary>
		public HopRow(DirectoryStack graphRow, DisplaySettings settings, ImageStream traceGrid)
		{
			_settings = settings;

			if (AddinManagerSymbolDictionary.PublishGroup(this) == null)
				HopGraph = new ServerToken(traceGrid);

			_traceGrid = traceGrid;

			Update(graphRow);
		}
		ImageStream _traceGrid;
		public bool ForSummary
		{
			// False when there is no grid as well as when the grid is not a summary.
			get { return _traceGrid?.ForSummary == true; }
		}
		/// <summary>
		/// Gets the column's value (using the formatter, if any)
		/// </summary>
		/// <param name="colNumber">The column number</param>
		/// <returns>The formatted result</returns>
		public string this[int colNumber]
		{
			// Needs a grid and a colNumber within _visContent; the column formats the current
			// TraceGraphRow.
			get { return _traceGrid._visContent[colNumber].DisplayText(TraceGraphRow); }
		}


		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// One shared args object per property, so raising a notification allocates nothing; WPF
		/// bindings match these names against property names.
		/// </summary>
		static readonly PropertyChangedEventArgs FocusLabelPropertyChangedArgs = new PropertyChangedEventArgs(MemoryConverter.PublishGroup(18678));
		static readonly PropertyChangedEventArgs TargetCountPropertyChangedArgs = new PropertyChangedEventArgs(MemoryConverter.PublishGroup(18699));
		static readonly PropertyChangedEventArgs IsFinalRowPropertyChangedArgs = new PropertyChangedEventArgs(MemoryConverter.PublishGroup(18732));
		static readonly PropertyChangedEventArgs HopCircleVisibilityPropertyChangedArgs = new PropertyChangedEventArgs(MemoryConverter.PublishGroup(18753));
		static readonly PropertyChangedEventArgs HopColorPropertyChangedArgs = new PropertyChangedEventArgs(MemoryConverter.PublishGroup(18792));
		static readonly PropertyChangedEventArgs HasAlertPropertyChangedArgs = new PropertyChangedEventArgs(MemoryConverter.PublishGroup(18809));
		static readonly PropertyChangedEventArgs AlertIconVisPropertyChangedArgs = new PropertyChangedEventArgs(MemoryConverter.PublishGroup(18826));
		static readonly PropertyChangedEventArgs PausedIconVisPropertyChangedArgs = new PropertyChangedEventArgs(MemoryConverter.PublishGroup(18851));
		static readonly PropertyChangedEventArgs ChartIconVisPropertyChangedArgs = new PropertyChangedEventArgs(MemoryConverter.PublishGroup(18878));
		static readonly PropertyChangedEventArgs ChartMiniIconVisPropertyChangedArgs = new PropertyChangedEventArgs(MemoryConverter.PublishGroup(18903));
		static readonly PropertyChangedEventArgs RouteChangedPropertyChangedArgs = new PropertyChangedEventArgs(MemoryConverter.PublishGroup(18936));
		static readonly PropertyChangedEventArgs HopPropertyChangedArgs = new PropertyChangedEventArgs(MemoryConverter.PublishGroup(18961));
		static readonly PropertyChangedEventArgs IPPropertyChangedArgs = new PropertyChangedEventArgs(MemoryConverter.PublishGroup(18968));
		static readonly PropertyChangedEventArgs NamePropertyChangedArgs = new PropertyChangedEventArgs(MemoryConverter.PublishGroup(3800));
		static readonly PropertyChangedEventArgs IndexerNamePropertyChangedArgs = new PropertyChangedEventArgs(MemoryConverter.PublishGroup(18973));
		
		/// <summary>
		/// Builds fresh args for an ad hoc name; a null name tells WPF that every property changed.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs property)
		{
			// Reads the event once so the null check and the call use the same delegate.
			PropertyChangedEventHandler handler = PropertyChanged;
			handler?.Invoke(this, property);
		}
		
		public void Update(DirectoryStack graphRow)
		{
			// TraceGraphRow is assigned first because SetHopColor and HopGraph.QuoteDrive read it.
			// A null row gives Hop 0 and no alert.
			TraceGraphRow = graphRow;
			Hop = graphRow?.Hop ?? 0;
			HasAlert = graphRow?.HasAlert ?? false;

			SetHopColor();

			// Paused follows the collector status only in summary grids with a collector;
			// elsewhere it keeps its previous value.
			if (graphRow?.Collector != null && ForSummary)
			{
				Paused = graphRow.CollectorStatus == CollectorStatus.Paused;
			}

			if (HopGraph != null)
			{
				HopGraph?.QuoteDrive(this);
			}


			// Hop has no notifying setter and IP and Name derive from TraceGraphRow, so they are
			// announced here after every update.
			FireChangeNotifications();
		}


		public void FireChangeNotifications()
		{
			OnPropertyChanged(HopPropertyChangedArgs);
			OnPropertyChanged(IPPropertyChangedArgs);
			OnPropertyChanged(NamePropertyChangedArgs);
			OnPropertyChanged(IndexerNamePropertyChangedArgs);
		}


		public void SetHopColor()
		{
			// A colour is shown only for a non-final row with a host, at least one packet and a
			// non-negative average; anything else hides the circle and clears the colour. Example:
			// warn 100, critical 200, average 150 gives BackColorWarn; an average equal to a
			// threshold falls into the higher level.
			if (TraceGraphRow != null && TraceGraphRow.Average >= 0 && !TraceGraphRow.Host.IsEmpty() && TraceGraphRow.TotalPacketCount > 0 && !IsFinalRow)
			{
				if (TraceGraphRow.Average < _settings.LatencyLevelWarn)
				{
					HopColor = BackColorGood;
				}
				else if (TraceGraphRow.Average < _settings.LatencyLevelCritical)
				{
					HopColor = BackColorWarn;
				}
				else
				{
					HopColor = BackColorCrit;
				}

				HopCircleVisibility = Visibility.Visible;
				return;
			}

			HopCircleVisibility = Visibility.Hidden;
			HopColor = Brushes.Transparent;
		}
		public void UpdateSettings(DisplaySettings settings)
		{
			// Only swaps the thresholds; HopColor keeps its old level until SetHopColor or Update
			// runs again.
			_settings = settings;
		}
	}

}
