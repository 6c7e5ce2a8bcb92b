/*
 * Backs a WPF user control holding a target box (TransDest), a period box and a toolbar, all wired
 * to the single MainWindow instance. The constructor binds the sentinel and settings combo boxes
 * to MainWindow collections, then hooks configuration changes and resizes. Each resize runs
 * Threshold, which moves the toolbar items after _toolbar into it when TransDest gets too narrow
 * and moves them back when there is room again. Text typed into the period box goes through
 * FindAssistant, which sets either the interaction mode or the focus period on the bound data.
 * FindXmlFile and DisableDatabase share errorPopup, so at most one warning popup is tracked at a
 * time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Seldevel.Utils;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Linq;
using System.Windows.Threading;
using IxdaRex.WPF;

namespace IxdaRex;
#pragma warning disable CA1001 // Types that own disposable fields should be disposable

/// <summary>
/// Interaction logic for DialogContext.xaml
/// </summary>
public partial class DialogContext : UserControl
{
	/// <summary>
	/// True while the trailing toolbar items sit in _toolbar; Threshold reads it to decide which
	/// way to move them.
	/// </summary>
	bool restarted =false;
	/// <summary>
	/// Width that TransDest must keep for the items to stay in ToolbarGroup; nothing in this class
	/// assigns it.
	/// </summary>
	public double PreviousWidth;
	/// <summary>
	/// The popup FindXmlFile opened, or null once DisableDatabase has closed it.
	/// </summary>
	private Popup? errorPopup = null;

	public DialogContext()
	{
		InitializeComponent();
		// The sentinel box lists the main window's sentinels, the settings box its configurations.
		TestHostComboBox.ItemsSource = MainWindow.Instance.comboBoxItems;
		FilterComboBox.ItemsSource = MainWindow.Instance.ob;
		MainWindow.Instance.ob.CollectionChanged += Configs_CollectionChanged;
		TransDest.MouseEnter += TargetEditBox_OnMouseEnter;
		SizeChanged += ho;
		// Runs once here so the settings item is shown or hidden correctly before any collection
		// change fires.
		NavigateControl();
	}
	/// <summary>
	/// Values over 90 are divided by 60 and use one format; other values are shown unchanged with a
	/// second format. The suffix s is added whenever the shown number is not 1, so 120 gives 2 plus
	/// the suffix, 45 gives 45 plus the suffix, and 1 gives no suffix.
	/// </summary>
	string QuoteDrive(float quoteDrive) {
		var colon = quoteDrive > 90f
			? quoteDrive / 60f
			: quoteDrive;
		var s = colon != 1f
			? MemoryConverter.PublishGroup(12126)
			: "";

		var unit = quoteDrive > 90f
			? string.Format(MemoryConverter.PublishGroup(12129), colon, s)
			: string.Format(MemoryConverter.PublishGroup(12156), quoteDrive, s);
		return unit;
	}

	private void Configs_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
		NavigateControl();
    }

	private void NavigateControl() {
		var lic = MainWindow.Instance.License;
		// Hidden when there is no license or when the settings box has fewer than two
		// configurations to choose from.
		SettlementsComboBoxItem.Visibility = lic.EffectiveMode == Seldevel.Licensing.LicenseStatusMode.Unlicensed || (FilterComboBox.Items.Count < 2)
			? Visibility.Collapsed
			: Visibility.Visible;
	}

	public void AllocateFile(string result)
	{
		// Hands the work, with this control's Dispatcher and Normal priority, to
		// ProjectQueue.PublishGroup.
		ProjectQueue.PublishGroup(Dispatcher, () =>
		{
			TransDest.jv.IsDropDownOpen = false;
			// The tip is the given result, a separator text, then the localized invalid-target
			// tip.
			var tip = string.Concat(result, MemoryConverter.PublishGroup(41544), LocalizationResources.Strings.InvalidTraceTargetTip);
			this.FindXmlFile(tip, LocalizationResources.Strings.InvalidTraceTarget, ViewToken.WarningColor, false);
		}, DispatcherPriority.Normal);
    }

	public void FindXmlFile(string text, string? tooltipText, Brush? foreground = null, bool disable = false)
	{
		// Closes any popup already open, so errorPopup only ever refers to the newest one.
		DisableDatabase();
		var control = new ViewToken(text, tooltipText, foreground, disable);
		// StaysOpen false makes WPF close the popup when the user clicks outside it; it is placed
		// against TransDest.jx.
		errorPopup = new Popup
		{
			AllowsTransparency = true,
			StaysOpen = false,
			IsOpen = true,
			PlacementTarget = TransDest.jx
		};
		// A click on the popup content or a key press in TransDest also closes it.
		control.MouseDown += (s, e) =>
		{
			DisableDatabase();
		};
		TransDest.KeyDown += (sender, e) =>
		{
			DisableDatabase();
		};
		errorPopup.Child = control;
	}

	public void DisableDatabase()
	{
		if (errorPopup != null) {
			errorPopup.IsOpen = false;
			// Cleared so that a second call does nothing.
			errorPopup = null;
		}
	}

	public void UncheckPane(CoreLib.BitmapQueue data)
	{
		// In All and TimeGraph mode the box shows the mode text instead of a period.
		if (data.InteractionMode is CoreLib.BitmapQueue.PackageCollection.TimeGraph or CoreLib.BitmapQueue.PackageCollection.All)
		{
			// Shows the text for the mode, which FindAssistant reads back as the same mode.
			PeriodBox.Text = CoreLib.BitmapQueue.PublishGroup(data.InteractionMode);
		}
		else
		{
			PeriodBox.Text = TimeSpanParser.TimeSpanToDisplay(data.FocusPeriod);
		}
	}

	public void QuoteBookmark(CoreLib.BitmapQueue data) {
		// 绑定数据
		AspectInfo.PublishGroup(PeriodBox, (text, makeValid) => {
			return FindAssistant(data, text, makeValid);
		});
	}

	public void UnregisterPlugin()
	{
		// Re-runs the toolbar width check outside a resize.
		Threshold();
	}

	/// <summary>
	/// Returns the text PeriodBox should show. All or TimeGraph text sets the mode. Anything else is
	/// read as a period.
	/// </summary>
	string FindAssistant(CoreLib.BitmapQueue dataContext, string newText, bool makeValid = false)
	{
		// A mode parsed from the text sets the mode only when it is All or TimeGraph; any other
		// text is handled as a period.
		if (CoreLib.BitmapQueue.QuoteDrive(newText) is CoreLib.BitmapQueue.PackageCollection service and (CoreLib.BitmapQueue.PackageCollection.All or CoreLib.BitmapQueue.PackageCollection.TimeGraph))
		{
			dataContext.InteractionMode = service;
			return CoreLib.BitmapQueue.PublishGroup(service);
		}
		else
		{
			var span = TimeSpanParser.TimeSpanFromString(newText);
			// A zero span, or a makeValid request, keeps the current FocusPeriod, so the box falls
			// back to the period already set.
			if (span == TimeSpan.Zero | makeValid)
			{
				span = dataContext.FocusPeriod;
			}
			dataContext.FocusPeriod = span;
			// Entering a period moves every mode except Live and Fixed to Live.
			if (dataContext.InteractionMode is not CoreLib.BitmapQueue.PackageCollection.Live and not CoreLib.BitmapQueue.PackageCollection.Fixed)
			{
				dataContext.InteractionMode = CoreLib.BitmapQueue.PackageCollection.Live;
			}
			return TimeSpanParser.TimeSpanToDisplay(span);
		}
	}

	void Threshold()
	{
		if (!restarted) {
			// Only collapses when TransDest has become narrower than PreviousWidth.
			if (TransDest.ActualWidth < PreviousWidth) {
				restarted = true;
				// SkipWhile drops the items before _toolbar and Skip(1) drops _toolbar itself,
				// leaving only the items after it; if _toolbar is not in ToolbarGroup the result
				// is empty.
				var targets = ToolbarGroup.Children.OfType<UIElement>()
										.SkipWhile(IncreasePlugin)
										.Skip(1)
										.ToArray();
				var length = targets.Length;
				for (int i = 0; i < length; i++) {
					ToolbarGroup.Children.Remove(targets[i]);
					var index = _toolbar.Children.Add(targets[i]);
					// Inside _toolbar the moved items take columns 0, 1, 2 and so on.
					Grid.SetColumn(targets[i], i);
				}
			}
		}
		else {
			// Subtracting _toolbar's width means the items only return once the width they take up
			// is free again, which keeps the layout from flipping back at once.
			if (TransDest.ActualWidth - _toolbar.ActualWidth >= PreviousWidth) {
				restarted = false;
				var bars = _toolbar.Children.OfType<UIElement>()
								.ToArray();
				// Restored items go in the columns right after ToolbarGroupLeft; if it sits in
				// column 2, they take columns 3, 4 and so on.
				var number = Grid.GetColumn(ToolbarGroupLeft) + 1;
				var length = bars.Length;
				for (int i = 0; i < length; i++) {
					_toolbar.Children.Remove(bars[i]);
					var index = ToolbarGroup.Children.Add(bars[i]);
					Grid.SetColumn(bars[i], number + i);
				}
			}
		}
	}

	async private void SentinelComboBoxItem_Remove(object sender, RoutedEventArgs e)
	{
		try {
			if ((sender as FrameworkElement)?.DataContext is IxdaRex.WPF.ComboBoxSentinelItem comboBoxItem) {
				// Fetches the session counts first, then deletes only when the user confirms with
				// OK.
				if ((await MainWindow.Instance.PingServer.GetSentinelInfo(comboBoxItem.SentinelInfo.ID)) is var count
					&& MessageBox.Show(string.Format(MemoryConverter.PublishGroup(47820), comboBoxItem?.SentinelInfo.Name, count.AssociatedSessions, count.AllSessions), MemoryConverter.PublishGroup(47929), MessageBoxButton.OKCancel) == MessageBoxResult.OK) {
					await MainWindow.Instance.PingServer.DeleteSentinel(comboBoxItem?.SentinelInfo.UniqueID);
					MainWindow.Instance.comboBoxItems.Remove(comboBoxItem!);
					// Once the removed sentinel is gone, the box falls back to its first entry.
					TestHostComboBox.SelectedItem = TestHostComboBox.Items[0];
					TestHostComboBox.UpdateLayout();
				}
			}
		}
		catch (Exception ex) {
			MainWindow.ExceptionHandler.FindAssistant(ex);
		}
	}

	private void TargetEditBox_OnMouseEnter(object sender, MouseEventArgs e) {
		try {
			// When Magneto is offline the first sentinel is selected; in both cases the settings
			// box and TransGuard are enabled.
			if (MainWindow.Instance.IsMagnetoEnabled) {
				if (!MainWindow.Instance.IsMagnetoOnline) {
					TestHostComboBox.SelectedIndex = 0;
				}
				FilterComboBox.IsEnabled = TransGuard.IsEnabled = true;
			}
		}
		catch (Exception ex) {
			MainWindow.ExceptionHandler.FindAssistant(ex);
		}
	}

	#region UI部分
	/*=== 生成样式UI部分 ===*/

	private ComboBoxItem SearchBookmark(float value) {
		// Wraps the text that QuoteDrive formats in a new combo box entry.
		var item = new ComboBoxItem();
		item.Content = QuoteDrive(value);
		return item;
	}


	private void ho(object s, SizeChangedEventArgs e)
	{
		Threshold();
	}

	private bool IncreasePlugin(UIElement element)
	{
		// 判断控件是否是_toolbar，如果是，返回false
		return element != _toolbar;
	}
	#endregion
}
