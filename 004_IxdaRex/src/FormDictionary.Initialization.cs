using System.Collections.Specialized;
using System.Windows.Controls;
using CoreLib;
using Newtonsoft.Json;

namespace IxdaRex
{
	public abstract partial class FormDictionary
	{
		/// <summary>
		/// Once the window's view model exists: the control bar, the grid and the embedded dock
		/// site are joined to this window's handlers, and the configuration index is taken over
		/// from the active window.
		/// </summary>
		private void OnViewModelInitialized(FormDictionary templateWindow, bool rootNode, bool nameAvailable)
		{
			ControlPanelControl.TestHostComboBox.DropDownOpened += SentinelComboBox_DropDownOpened;
			ControlPanelControl.TestHostComboBox.SelectionChanged += SentinelComboBox_SelectionChanged;
			TraceGrid.list.SelectionChanged += List_SelectionChanged;
			((INotifyCollectionChanged)TraceGrid.list.Items).CollectionChanged += BaseTraceWindow_CollectionChanged;
			TraceGrid.ColumnsSizeChanged += DeleteVector;
			TraceGrid.HopRowAdded += ClearIcon;
			EmbeddedDockSite.WindowRegistered += EmbeddedDockSite_WindowRegistered;
			EmbeddedDockSite.WindowsClosing += EmbeddedDockSite_WindowsClosing;
			EmbeddedDockSite.WindowAutoHidePopupOpened += EmbeddedDockSite_WindowAutoHidePopupOpened;
			ClearMenuItem();
		}

		/// <summary>
		/// Once the view model and the grid's columns exist: the columns are laid out as the window
		/// it was opened from has them, else as the last layout saved for its kind of window.
		/// </summary>
		private void OnInitialized(FormDictionary templateWindow, bool rootNode, bool nameAvailable)
		{
			var layout = templateWindow?.FormatImage()?.ColumnDisplayStates;
			if (layout == null)
			{
				var saved = NetworkResolverSymbolDictionary.PublishGroup(this) != null
					? ServerInvoker.EphemeralSettings.DefaultSummaryColumnState
					: ServerInvoker.EphemeralSettings.DefaultTargetColumnState;
				if (!string.IsNullOrEmpty(saved))
					layout = JsonConvert.DeserializeObject<SelectionDictionary>(saved);
			}
			if (layout != null)
				TraceGrid.ApplyColumnLayout(layout);
		}
	}
}
