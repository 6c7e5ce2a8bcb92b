/*
 * Hosts a time-based network graph made of four stacked canvases: the main latency graph, jitter,
 * route and a footer. It turns mouse drags, wheel turns and context-menu choices into changes of
 * the view model's visible time window. The constructor subscribes to view-model, display-settings
 * and ping-server events. Most handlers post their work to the dispatcher and end in
 * SelectMenuItem, which asks every child canvas to redraw. Pixel-to-time mapping uses the footer
 * canvas width and the view period, while ProcessView and FindAction map times back to pixels. The
 * license mode caps the view period in several places, and comments are created, edited or deleted
 * through the collector on a background task.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CoreLib;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;

namespace IxdaRex
{
    /// <summary>
    /// Interaction logic for TimeGraphControl.xaml
    /// </summary>
    public partial class MenuList : UserControl
    {
        public const float PlotElementsPerPoint = 1;
        public const string LOCAL_MACHINE = "Local Machine";

        /// <summary>
        /// The time-graph model passed to the constructor. Its TimeGraphPeriod, InteractionMode and
        /// focus times drive the pixel mapping in ProcessView and FindAction, and decide which
        /// period menu items are checked.
        /// </summary>
        public BitmapQueue colorInstance;

        /// <summary>
        /// The comment that ContextMenu_Opened found near the right-clicked time, or null when none
        /// lies within the sensitivity window. It decides whether the menu offers edit and delete
        /// or add, and it is what the edit and delete handlers act on.
        /// </summary>
        private IComment sentinelMarker;
        private ScrollViewer summaryScrollViewer;
        /// <summary>
        /// The time under the pointer when the context menu opened. A new comment is placed at this
        /// time rather than at wherever the pointer is when the menu item is clicked.
        /// </summary>
        private DateTime sentinelForTimePoint;
        private Typeface formattedTextTypeface;
        /// <summary>
        /// A one-shot timer that fades the highlight out. It is cleared to null whenever it fires
        /// or the highlight is cancelled.
        /// </summary>
        private DispatcherTimer highlightTimer;
        private DisplaySettings _displaySettings;
        /// <summary>
        /// A pending tooltip timer. Each mouse move replaces it, so only the timer from the latest
        /// resting position can fire.
        /// </summary>
        private DispatcherTimer tooltipTimer;
        private float _latencyScaleMin;
        private float _maxPktLossPc;
        private float _latencyScaleMax;
        private ContextSettings _timegraph;
        private NodeType _timegraphBounds;
        private TemplateProvider _routeGraph;
        private SymbolSite _jittergraph;
        private StubSite _footerGraph;
        private CommandDictionary viewmodel;
        private bool isOnSummaryPage;
        /// <summary>
        /// Set while the left button drags the view. It suppresses tooltips and lets
        /// TimeGraph_MouseMove scroll.
        /// </summary>
        private bool isDraggingToScroll;
        private bool isMiddleDragging;
        /// <summary>
        /// The drag anchor: the last pointer x and the view's right time. Both are advanced on
        /// every move, so each move applies only its own small delta.
        /// </summary>
        private double lastpos;
        private DateTime lastTime;
        private double lastwheelpoint2;
        /// <summary>
        /// The wheel scroll step in minutes, the number of timer ticks left to repeat it, and the
        /// lazily created timer that repeats it.
        /// </summary>
        private float wheeldirection;
        private int scrollItr;
        private DispatcherTimer wheelTimer;

        /// <summary>
        /// Measured label widths cached per type and shared by every instance. A value of zero
        /// means the width has not been measured yet.
        /// </summary>
        private static double PLTextFullSize;
        private static double PLTextSmallSize;
        private static double LatencyLabelFullSize;
        private static double LatencyLabelSmallSize;

        /// <summary>
        /// Subscriptions come first, then InitializeComponent. Every statement that touches a named
        /// XAML element (highlight rectangle, borders, labels) has to run after it.
        /// </summary>
        public MenuList(SymbolQueue summaryPage, CommandDictionary viewModel, BitmapQueue timeGraphModel, DisplaySettings displaySettings, ScrollViewer scrollViewer)
        {
            // Written to the field, not the property: the property setter writes to an axis label
            // that does not exist until InitializeComponent has run.
            _maxPktLossPc = 30;
            DisplaySettings = displaySettings;
            DisplaySettings.Changed += OnDisplaySettingsChanged;
            // The scroll timer is shared with the summary page. The wheel handler starts it when
            // the wheel is not used for the graph, and skips graph scrolling while it runs.
            ScrollTimer = summaryPage.ScrollTimer;
            IxdaRex.WPF.MainWindow.Instance.PingServer.MagnetoClientChanged += UpdateSentinelLabel;
            Bounds = new NodeType();
            GraphVM = viewModel;
            GraphVM.FindXmlFile += OnViewChanged;
            GraphVM.GraphTemporals.NavigateControl += OnInteractionModeChanged;
            GraphVM.AllocateFile += OnGraphUpdateRequested;
            GraphVM.GraphTemporals.UnregisterPlugin += OnLiveScrollingChanged;
            GraphVM.GraphTemporals.QuoteBookmark += OnGraphTimeLabelChanged;
            GraphVM.QuoteBookmark += OnHopNumberChanged;
            GraphVM.FindAssistant += OnHostChanged;
            GraphVM.DisableDatabase += OnGraphRefreshRequested;
            GraphVM.FormatImage += OnHighlightChanged;
            colorInstance = timeGraphModel;
            summaryScrollViewer = scrollViewer;
            InitializeComponent();
            HighlightRectangle.Fill = ProcessStream.PublishGroup(MenuItemToken.filterID);
            // Aliased edge mode turns off edge anti-aliasing for the whole subtree, so graph lines
            // and rectangles stay sharp on pixel boundaries.
            SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
            // Built from the control's own font settings, so text measured here matches the text
            // the control shows.
            formattedTextTypeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

            JitterCanvas = new SymbolSite(viewModel);
            // The delegate reads the DisplaySettings property at call time, so the child canvas
            // always sees the object currently assigned to this control.
            JitterCanvas.GetDisplaySettings = () => DisplaySettings;
            JitterCanvas.QuoteDrive += OnJitterScaleChanged;
            JitterGraphBorder.Child = JitterCanvas;

            GraphCanvas = new ContextSettings(this) { Name = MemoryConverter.PublishGroup(30562), Margin = new Thickness(0) };

            RouteCanvas = new TemplateProvider(viewModel);
            RouteCanvas.GetDisplaySettings = () => DisplaySettings;
            RouteGraphBorder.Child = RouteCanvas;
            TimeGraphBorder.Child = GraphCanvas;

            // Moving over the main graph schedules a tooltip, and leaving it hides any tooltip and
            // cancels a pending one.
            GraphCanvas.MouseMove += (s, e) => OnGraphMouseMove(e);
            GraphCanvas.MouseLeave += (s, e) => ResetTooltipTimer(e);

            SearchBookmark();

            // The initial axis labels are formatted from the canvas's own values. Later updates go
            // through the LatencyScaleMin, LatencyScaleMax and MaxPktLossPc setters.
            LatencyAxisMaximumLabel.Content = GraphCanvas.QuoteDrive.ToString(MemoryConverter.PublishGroup(30579));
            LatencyAxisMinumumLabel.Content = GraphCanvas.NavigateControl.ToString(MemoryConverter.PublishGroup(30579));
            LostPackQaulityAxisMaxLabel.Content = GraphCanvas.FindXmlFile.ToString(MemoryConverter.PublishGroup(30343));

            FooterCanvas = new StubSite(formattedTextTypeface, FontSize, this) { Name = MemoryConverter.PublishGroup(30588), Margin = new Thickness(0), MinHeight = 24 };
            FooterBorder.Child = FooterCanvas;

            // ForSummary stays false unless a summary page is supplied. It controls the
            // trace-window menu item and the Magneto indicator.
            if (summaryPage != null)
                ForSummary = summaryPage.ForSummary;

            // The label pass and the settings pass run once here, so the control is complete
            // before the first change event arrives.
            UpdateSentinelLabel();
            ApplyDisplaySettings();
        }

        /// <summary>
        /// Resolved once, when the type is first used, and shared by every instance.
        /// </summary>
        public static Brush TickMarkTextBrush { get; private set; } = ProcessStream.PublishGroup(MenuItemToken.nameMap);
        public static Brush PacketLossLabelBrush { get; private set; } = ProcessStream.PublishGroup(MenuItemToken.messageSet);
        public static Brush ViewPeriodLabelBrush { get; private set; } = ProcessStream.PublishGroup(MenuItemToken.currentSession);
        public static Brush HostLabelBrush { get; private set; } = ProcessStream.PublishGroup(MenuItemToken.reasonLength);
        public static Brush LatencyAxisLabelBrush { get; private set; } = ProcessStream.PublishGroup(MenuItemToken.parentLine);
        public static Brush LatencyMaxValueBrush { get; private set; } = ProcessStream.PublishGroup(MenuItemToken.captionCount);
        public static Brush LatencyMinValueBrush { get; private set; } = ProcessStream.PublishGroup(MenuItemToken.namesCache);
        public static Brush JitterLabelBrush { get; private set; } = ProcessStream.PublishGroup(MenuItemToken.activePropStore);

        public DisplaySettings DisplaySettings
        {
            get { return _displaySettings; }
            set { _displaySettings = value; }
        }

        public DispatcherTimer ScrollTimer { get; private set; }

        public float LatencyScaleMin
        {
            get { return _latencyScaleMin; }
            set
            {
                // The label is rewritten only when the value really changes.
                if (_latencyScaleMin != value)
                {
                    _latencyScaleMin = value;
                    LatencyAxisMinumumLabel.Content = _latencyScaleMin;
                }
            }
        }

        public float MaxPktLossPc
        {
            get { return _maxPktLossPc; }
            set
            {
                // Unlike the latency setters, this one rewrites the label even when the value is
                // unchanged.
                _maxPktLossPc = value;
                LostPackQaulityAxisMaxLabel.Content = _maxPktLossPc.ToString(MemoryConverter.PublishGroup(30343));
            }
        }

        public float LatencyScaleMax
        {
            get { return _latencyScaleMax; }
            set
            {
                if (_latencyScaleMax != value)
                {
                    _latencyScaleMax = value;
                    LatencyAxisMaximumLabel.Content = _latencyScaleMax;
                }
            }
        }

        public IHost Host
        {
            get { return GraphVM.Host; }
        }

        public ContextSettings GraphCanvas
        {
            get { return _timegraph; }
            private set { _timegraph = value; }
        }

        public NodeType Bounds
        {
            get { return _timegraphBounds; }
            private set { _timegraphBounds = value; }
        }

        public TemplateProvider RouteCanvas
        {
            get { return _routeGraph; }
            private set { _routeGraph = value; }
        }

        public SymbolSite JitterCanvas
        {
            get { return _jittergraph; }
            private set { _jittergraph = value; }
        }

        public StubSite FooterCanvas
        {
            get { return _footerGraph; }
            private set { _footerGraph = value; }
        }

        public CommandDictionary GraphVM
        {
            get { return viewmodel; }
            private set { viewmodel = value; }
        }

        public bool ForSummary
        {
            get { return isOnSummaryPage; }
            private set { isOnSummaryPage = value; }
        }

        /// <summary>
        /// Raised with the collector's ID, plus the host ID on mouse-up, so a listener can tell
        /// which graph was used.
        /// </summary>
        public event Action<string, int> TimegraphMouseUpEvent;
        public event Action<string> TimegraphMousedOverEvent;

        /// <summary>
        /// Closes the tooltip and stops any pending timer, so a tooltip scheduled earlier cannot
        /// reopen the popup after it was hidden.
        /// </summary>
        private void HidePopup()
        {
            GraphCanvas.PublishGroup.IsOpen = false;
            var timer = tooltipTimer;
            if (timer != null)
                timer.Stop();
        }

        /// <summary>
        /// A move to a new point hides the current tooltip and records the point. A fresh timer
        /// then replaces the old one. This DispatcherTimer constructor starts the timer at once,
        /// and the tick stops it, so it fires only once, 950 ms after the last move.
        /// </summary>
        private void ScheduleTooltip(Point position)
        {
            if (GraphCanvas.LastMousePoint != position)
            {
                HidePopup();
                GraphCanvas.LastMousePoint = position;
            }
            tooltipTimer?.Stop();
            tooltipTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(950), DispatcherPriority.Normal, (s, args) =>
            {
                ((DispatcherTimer)s).Stop();
                ShowTooltip(position);
            }, Dispatcher.CurrentDispatcher);
        }

        /// <summary>
        /// The tooltip opens only if the pointer has not moved since it was scheduled (the recorded
        /// point still equals the position) and no drag is in progress. The view model supplies the
        /// text for the time and pixel under the pointer, and null text means no tooltip.
        /// </summary>
        private void ShowTooltip(Point position)
        {
            var savedpt = GraphCanvas.LastMousePoint;
            var time = GetTimeAtMousePosition();
            if (savedpt == position)
            {
                if (!isMiddleDragging && !isDraggingToScroll)
                {
                    var text = GraphVM.AttachMemory(time, (int)Mouse.GetPosition(GraphCanvas).X);
                    if (text != null)
                    {
                        // The popup is placed 10 px right of and below the pointer. It is sized
                        // from a 15-point FormattedText of the same string.
                        GraphCanvas.PublishGroup.Placement = PlacementMode.Relative;
                        GraphCanvas.PublishGroup.HorizontalOffset = position.X + 10;
                        GraphCanvas.PublishGroup.VerticalOffset = position.Y + 10;
                        GraphCanvas.PublishGroup.PlacementTarget = GraphCanvas;
                        var formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, formattedTextTypeface, 15, Brushes.Black);
                        GraphCanvas.PublishGroup.Content = formattedText.Text;
                        GraphCanvas.PublishGroup.RenderSize = new Size(formattedText.Width, formattedText.Height);
                        GraphCanvas.PublishGroup.IsOpen = true;
                    }
                }
            }
        }

        private void TimeGraph_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Recording the exit point and hiding the popup stops a timer scheduled just before
            // leaving from showing a tooltip over an area the pointer has left.
            _timegraph.LastMousePoint = e.GetPosition(_timegraph);
            HidePopup();
        }

        private void ResetTooltipTimer(MouseEventArgs e)
        {
            _timegraph.LastMousePoint = e.GetPosition(_timegraph);
            HidePopup();
        }

        private void OnGraphMouseMove(MouseEventArgs e)
        {
            // Raised on every move, including during drags, before the tooltip logic decides
            // whether to hide or schedule.
            TimegraphMousedOverEvent?.Invoke(GraphVM.Collector.CollectorID);
            if (isDraggingToScroll || isMiddleDragging)
            {
                HidePopup();
                return;
            }
            ScheduleTooltip(e.GetPosition(GraphCanvas));
        }

        private void OnGraphRefreshRequested(float value)
        {
            SelectMenuItem();
        }

        private void OnJitterScaleChanged(float value)
        {
            UpdateJitterAxisLabel();
        }

        /// <summary>
        /// Positions the jitter axis label. JitterCanvas.PublishGroup serves here as the full-scale
        /// value of the jitter axis. The label returns early when jitter is disabled.
        /// </summary>
        private void UpdateJitterAxisLabel()
        {
            if (!GraphVM.JitterEnabled)
                return;
            var text = "";
            double num = 0.0;
            // A target line is drawn when a fixed scale is set or the target line exceeds the
            // current scale. Example: height 100, scale 50, target 20 gives 100 - round(40) = 60,
            // then minus half a 12-pt font gives a top margin of 54.
            if (DisplaySettings.ScaleJitterMS > 0 || DisplaySettings.JitterGraphTargetLine > JitterCanvas.PublishGroup)
            {
                text = DisplaySettings.JitterGraphTargetLine.ToString();
                num = (int)(JitterCanvas.ActualHeight - System.Math.Round(DisplaySettings.JitterGraphTargetLine / JitterCanvas.PublishGroup * JitterCanvas.ActualHeight));
                num -= JitterAxisMaximumLabel.FontSize / 2.0;
                // A target above the scale gives a negative offset. Example: target 60 and scale
                // 50 give 100 - 120 - 6 = -26. The label then shows the fixed or current scale
                // value and is pinned to the top.
                if (num < 0.0)
                {
                    text = Utils.PageQueueSymbolDictionary.PublishGroup((double)(DisplaySettings.ScaleJitterMS > 0
                        ? DisplaySettings.ScaleJitterMS
                        : JitterCanvas.PublishGroup), 2).ToString();
                    num = 0.0;
                }
            }
            else
            {
                // With no target line shown, the label shows the current scale value at its
                // existing margin of zero.
                text = Utils.PageQueueSymbolDictionary.PublishGroup((double)JitterCanvas.PublishGroup, 2).ToString();
            }

            this.JitterAxisMaximumLabel.Content = text;
            Thickness margin = this.JitterAxisMaximumLabel.Margin;
            margin.Top = num;
            this.JitterAxisMaximumLabel.Margin = margin;
        }

        private void OnHostChanged(int hopNumber, IHost host)
        {
            // Posted to the dispatcher so the text blocks are written on the UI thread, whichever
            // thread raised the change.
            Dispatcher.BeginInvoke(new Action(SearchBookmark), DispatcherPriority.Normal);
        }

        private void OnHopNumberChanged(object sender, ushort hopNumber)
        {
            Dispatcher.BeginInvoke(new Action(SearchBookmark), DispatcherPriority.Normal);
        }

        public void SearchBookmark()
        {
            HostToolTip.Text = GraphVM.Host.FullDisplayName;
            // Hop numbers below 1 leave the label empty. Otherwise the label is built from the
            // localized template, the key "HostNumber" and the hop number.
            TimeGraphHopLabel.Text = GraphVM.HopNumber < 1
                ? string.Empty
                : StreamStackSymbolDictionary.PublishGroup(LocalizationResources.Strings.TimeGraphHopLabel, "HostNumber", GraphVM.HopNumber);
        }

        private void OnGraphTimeLabelChanged()
        {
            Dispatcher.BeginInvoke(new Action(UpdateGraphTimeLabel), DispatcherPriority.Normal);
        }

        void UpdateGraphTimeLabel()
        {
            TimeGraphTimeLabel.Text = GraphVM.GraphTimeLabel;
        }

        private void OnDisplaySettingsChanged(DisplaySettings settings)
        {
            ApplyDisplaySettings();
        }

        /// <summary>
        /// Re-posts itself when called off the UI thread and returns at once, so every statement
        /// below runs on the dispatcher thread.
        /// </summary>
        void ApplyDisplaySettings()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(ApplyDisplaySettings), DispatcherPriority.Normal);
                return;
            }

            GraphCanvas.LatencyLevelCrit = DisplaySettings.LatencyLevelCritical;
            GraphCanvas.LatencyLevelWarn = DisplaySettings.LatencyLevelWarn;
            // The latency scale is reset to 0..500 on every settings change. The setters update
            // the axis labels only if the values differ.
            LatencyScaleMax = 500;
            LatencyScaleMin = 0;
            GraphCanvas.ShowLatencyLines = DisplaySettings.ShowLatencyLines;
            GraphCanvas.ShowLatencyLevels = DisplaySettings.ShowLatencyRanges;

            // The packet-loss column is 30 px wide only when packet loss is graphed and
            // LostPacketPc is not negative. Otherwise it takes no space.
            if (DisplaySettings.GraphPacketLoss && DisplaySettings.LostPacketPc >= 0)
                LostPackQualityCol.Width = new GridLength(30);
            else LostPackQualityCol.Width = new GridLength(0);
            // Row sizes and labels are refreshed before SelectMenuItem redraws the canvases,
            // followed by the remaining text labels.
            UpdateJitterGraphVisibility();
            UpdateJitterAxisLabel();
            UpdateRouteGraphVisibility();
            SelectMenuItem();
            UpdateGraphTimeLabel();
            UpdatePacketLossLabels();
            UpdateConfigurationLabel();
        }

        /// <summary>
        /// Async void, so any exception is caught here and passed to the main window's handler
        /// instead of escaping the UI thread. A missing view model or collector clears the
        /// indicator.
        /// </summary>
        private async void UpdateConfigurationLabel()
        {
            try
            {
                var configurationName = GraphVM?.Collector?.GetConfigurationNameAsync();
                if (configurationName != null)
                {
                    MagnetoIndicator.Text = await configurationName;
                }
                else
                {
                    MagnetoIndicator.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                IxdaRex.WPF.MainWindow.ExceptionHandler.FindAssistant(ex);
            }
        }

        void UpdateRouteGraphVisibility()
        {
            // Gives the route row its configured height when the route graph is enabled and a
            // height of zero otherwise. The row height is what makes room for the route graph.
            if (GraphVM.RouteGraphEnabled)
            {
                RouteCanvas.Visibility = Visibility.Visible;
                RouteCanvasGridRow.Height = new GridLength(DisplaySettings.RouteGraphHeight);
            }
            else
            {
                RouteCanvas.Visibility = Visibility.Visible;
                RouteCanvasGridRow.Height = new GridLength(0);
            }
        }

        void UpdateJitterGraphVisibility()
        {
            // The jitter canvas is collapsed and its row set to zero when jitter is disabled. This
            // also makes UpdateJitterAxisLabel return early.
            if (GraphVM.JitterEnabled)
            {
                JitterCanvas.Visibility = Visibility.Visible;
                JitterGraphRow.Height = new GridLength(DisplaySettings.JitterGraphHeight);
            }
            else
            {
                JitterCanvas.Visibility = Visibility.Collapsed;
                JitterGraphRow.Height = new GridLength(0);
            }
        }

        private void OnInteractionModeChanged()
        {
            // In SupporterEdition the Fixed interaction mode is not allowed. Any switch to it is
            // reverted and the history-analysis message is shown.
            if (GraphVM.EffectiveMode == LicenseStatusMode.SupporterEdition)
            {
                if (GraphVM.GraphTemporals.InteractionMode == BitmapQueue.PackageCollection.Fixed)
                {
                    // The revert to TimeGraph is posted rather than done inline, so it does not run
                    // inside the notification raised by the mode change itself.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        GraphVM.GraphTemporals.InteractionMode = BitmapQueue.PackageCollection.TimeGraph;
                    }), DispatcherPriority.Normal);
                    ShowHistoryAnalysisNag();
                }
            }
        }

        /// <summary>
        /// Applies license limits to a view change. SupporterEdition may neither leave live
        /// scrolling nor exceed a 10-minute period, and either correction shows the message.
        /// NotActivated is capped at 48 hours without a message. A redraw is always posted at the
        /// end.
        /// </summary>
        private void OnViewChanged(CommandDictionary viewModel, DateTime time, TimeSpan period)
        {
            if (GraphVM.EffectiveMode == LicenseStatusMode.SupporterEdition)
            {
                bool update = false;
                if (!GraphVM.GraphTemporals.IsLiveScrolling)
                {
                    // Posted rather than called inline because this runs inside the view-change
                    // notification. ResolveBitmap then runs after the handler returns.
                    Dispatcher.BeginInvoke(new Action(() => GraphVM.ResolveBitmap()));
                    update = true;
                }

                if (GraphVM.ViewPeriod.TotalMinutes > 10)
                {
                    GraphVM.ViewPeriod = TimeSpan.FromMinutes(10);
                    update = true;
                }

                if (update)
                {
                    ShowHistoryAnalysisNag();
                }
            }
            else if (GraphVM.EffectiveMode == LicenseStatusMode.NotActivated)
            {
                if (GraphVM.ViewPeriod.TotalHours > 48)
                {
                    GraphVM.ViewPeriod = TimeSpan.FromHours(48);
                }
            }
            Dispatcher.BeginInvoke(new Action(SelectMenuItem), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Posting lets the caller's event handling finish before the popup is built.
        /// </summary>
        void ShowHistoryAnalysisNag()
        {
            Dispatcher.BeginInvoke(new Action(DisplayHistoryAnalysisNag), DispatcherPriority.Normal);
        }

        void DisplayHistoryAnalysisNag()
        {
            // The message is built at 1.2 times its default font size, without a pointer.
            var nag = new ViewToken(LocalizationResources.Strings.TimeGraphHistoryAnalysisNag, "", null, false);
            nag.ShowPointer = false;
            nag.FontSize = nag.FontSize * 1.2;
            // The popup opens 150 ms later, offset upward by half the control's Height. It closes
            // after 5 seconds, when clicked, or, because StaysOpen is false, on a click elsewhere.
            Dispatcher.BeginInvoke(new Action(async () =>
            {
                await Task.Delay(150);
                var popup = new Popup
                {
                    AllowsTransparency = true,
                    StaysOpen = false,
                    IsOpen = true,
                    PlacementTarget = this,
                    Child = nag,
                    VerticalOffset = -(Height / 2)
                };
                nag.MouseDown += (s, args) => popup.IsOpen = false;
                await Task.Delay(5000);
                popup.IsOpen = false;
            }), DispatcherPriority.Normal);
        }

        private void OnGraphUpdateRequested(int value)
        {
            // A change of any value only posts a redraw.
            Dispatcher.BeginInvoke(new Action(SelectMenuItem), DispatcherPriority.Normal);
        }

        private void OnLiveScrollingChanged()
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(SelectMenuItem), DispatcherPriority.Normal);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Text is measured with the control's typeface, the current culture and the tick-mark
        /// brush, so measured widths match drawn tick labels.
        /// </summary>
        FormattedText CreateFormattedText(string text)
        {
            return new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, formattedTextTypeface, this.timeGraph.FontSize, TickMarkTextBrush);
        }

        /// <summary>
        /// Returns the rendered width and height of the text for callers that lay out labels around
        /// the graph.
        /// </summary>
        public void ListDevice(string text, out double width, out double height)
        {
            var formattedText = CreateFormattedText(text);
            width = formattedText.Width;
            height = formattedText.Height;
        }

        public void SelectMenuItem()
        {
            // Redraws the main, jitter, footer and route canvases on the UI thread, re-posting
            // itself from other threads. The canvas's QuickLiveScroll.PublishGroup then follows
            // the negation of IsLiveScrolling.
            if (Dispatcher.CheckAccess())
            {
                GraphCanvas.QuoteBookmark();
                JitterCanvas.AllocateFile();
                FooterCanvas.UncheckPane();
                RouteCanvas.NavigateControl();

                GraphCanvas.QuickLiveScroll.PublishGroup = !GraphVM.GraphTemporals.IsLiveScrolling;
            }
            else Dispatcher.BeginInvoke(new Action(SelectMenuItem), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Maps a time to an x offset in the element. Example: view left 12:00, period 10 min, time
        /// 12:05 and width 400 give a ratio of 0.5 and x 200. Ratios above 1 are clamped to the
        /// right edge. Times before the left edge give a negative x.
        /// </summary>
        public double ProcessView(FrameworkElement element, DateTime time)
        {
            var viewTime = time - GraphVM.ViewLeftTime;
            var ratio = viewTime.TotalMinutes / this.colorInstance.TimeGraphPeriod.TotalMinutes;

            if (ratio > 1) ratio = 1;
            return ratio * element.ActualWidth;
        }

        /// <summary>
        /// Returns the focus range as a rectangle in element pixels. Example: period 10 min, focus
        /// from 2 to 7 min after the view's left time and width 500 give num1 0.2 and num2 0.7, so
        /// x 100 and width 250. A focus end at or beyond the period keeps num2 at 1.
        /// </summary>
        public Rect FindAction(FrameworkElement element)
        {
            Rect rect = new Rect();
            // The rectangle covers the focus range only in Fixed mode. In any other mode
            // it stays empty.
            if (this.colorInstance.InteractionMode == BitmapQueue.PackageCollection.Fixed)
            {
                double num1 = 0.0,
                    num2 = 1.0;

                TimeSpan timeSpan1 = this.colorInstance.FocusLeftTime - GraphVM.ViewLeftTime;
                if ((timeSpan1 != TimeSpan.Zero))
                {
                    num1 = timeSpan1.TotalMinutes / this.colorInstance.TimeGraphPeriod.TotalMinutes;
                    if (num1 > 1.0) num1 = 1.0;
                }

                TimeSpan timeSpan2 = this.colorInstance.FocusRightTime - GraphVM.ViewLeftTime;
                if (timeSpan2 == TimeSpan.Zero)
                {
                    num2 = 0.0;
                }
                else if (timeSpan2.TotalMinutes < this.colorInstance.TimeGraphPeriod.TotalMinutes)
                {
                    num2 = timeSpan2.TotalMinutes / this.colorInstance.TimeGraphPeriod.TotalMinutes;
                }

                rect.X = num1 * element.ActualWidth;
                rect.Width = num2 * element.ActualWidth - rect.X;
                rect.Height = element.ActualHeight;
            }

            return rect;
        }

        private void TimeGraph_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click passes the time under the pointer to the view model as the new end
            // point.
            DateTime newEndPoint = GetTimeAtMousePosition();
            this.GraphVM.UpdateBuilder(newEndPoint);
        }

        /// <summary>
        /// Converts the pointer's x over the footer canvas into a time. Example: width 800, x 200
        /// and period 60 min give 15 minutes after ViewLeftTime. The value is in minutes, as
        /// AddMinutes consumes it. The result then passes through QuoteDrive with TicksPerPoint.
        /// </summary>
        DateTime GetTimeAtMousePosition()
        {
            var relativeMousePoint = Mouse.GetPosition(this.FooterCanvas);
            var percentageScrolled = relativeMousePoint.X / this.FooterCanvas.ActualWidth;

            var millis = this.GraphVM.ViewPeriod.TotalMinutes * percentageScrolled;

            return Utils.SelectionContextSymbolDictionary.QuoteDrive(GraphVM.ViewLeftTime.AddMinutes(millis), GraphVM.TicksPerPoint);
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;
            CheckTimePeriodMenuItems(cm);

            // The search window spans the minutes covered by 20 pixels. Example: 60 minutes over
            // 600 px gives 0.1 min per px, so a window of 2 minutes.
            var sensitivity = (GraphVM.ViewPeriod.TotalMinutes / FooterCanvas.ActualWidth) * 20;

            var time = GetTimeAtMousePosition();
            sentinelForTimePoint = time;
            // The first menu item must be a MenuItem. It becomes a disabled header showing the
            // clicked time in local long-time format.
            var headerMenuItem = cm.Items[0] as MenuItem;
            headerMenuItem.Header = time.ToLocalTime().ToLongTimeString();
            headerMenuItem.IsEnabled = false;

            // The menu offers edit and delete when a comment lies near the time, and add
            // otherwise.
            sentinelMarker = GraphVM.EnableReference(time, sensitivity, true);

            if (sentinelMarker != null)
            {
                editSentinel.Visibility = Visibility.Visible;
                deleteSentinel.Visibility = Visibility.Visible;
                addSentinel.Visibility = Visibility.Collapsed;
            }
            else
            {
                editSentinel.Visibility = Visibility.Collapsed;
                deleteSentinel.Visibility = Visibility.Collapsed;
                addSentinel.Visibility = Visibility.Visible;
            }

            menuItemSeparator.Visibility = Visibility.Visible;
            // Opening the trace window is offered only on the summary page, and its separator
            // follows the item's visibility.
            openTraceWindow.Visibility = isOnSummaryPage ? Visibility.Visible : Visibility.Collapsed;
            menuItemSeparatorPlayTraceroute.Visibility = openTraceWindow.Visibility;
        }

        /// <summary>
        /// Items whose Tag parses as an integer are period items in minutes. Other items are left
        /// alone. An item is checked when its minutes equal the model period. SupporterEdition
        /// shows only the 10-minute item, NotActivated shows items up to 2880 minutes (48 hours),
        /// and every other mode shows all of them.
        /// </summary>
        void CheckTimePeriodMenuItems(ContextMenu contextMenu)
        {
            foreach (var item in contextMenu.Items)
            {
                var menu = item as FrameworkElement;
                var temp = 0;
                if (int.TryParse(menu.Tag as string, out temp))
                {
                    var menuItem = menu as MenuItem;
                    menuItem.IsChecked = temp == this.colorInstance.TimeGraphPeriod.TotalMinutes;
                    if (GraphVM.EffectiveMode == LicenseStatusMode.SupporterEdition)
                        menuItem.Visibility = temp == 10 ? Visibility.Visible : Visibility.Collapsed;
                    else if (GraphVM.EffectiveMode == LicenseStatusMode.NotActivated)
                        menuItem.Visibility = temp <= 2880 ? Visibility.Visible : Visibility.Collapsed;
                    else menuItem.Visibility = Visibility.Visible;
                }
            }
        }

        private void FocusTime_Checked(object sender, RoutedEventArgs e)
        {
            // The sender's Tag must be an integer number of minutes, the same tags
            // CheckTimePeriodMenuItems reads.
            GraphVM.ViewPeriod = TimeSpan.FromMinutes(int.Parse((string)((MenuItem)sender).Tag));
        }

        private void miTrackLive_Click(object sender, RoutedEventArgs e)
        {
            this.GraphVM.IncreasePlugin();
        }

        private void TimeGraph_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any button press hides the tooltip first. The middle button only marks a middle
            // drag, while the left button starts a scroll drag unless one is already running.
            this.HidePopup();
            if (e.ChangedButton == MouseButton.Middle)
            {
                this.isMiddleDragging = true;
            }
            else if (e.LeftButton == MouseButtonState.Pressed || e.ChangedButton == MouseButton.Left)
            {
                if (!this.isDraggingToScroll)
                {
                    // QuoteVector is called before the anchor is taken. The anchor is the pointer
                    // x and the current ViewRightTime.
                    this.GraphVM.QuoteVector();
                    this.lastpos = e.GetPosition(GraphCanvas).X;
                    this.lastTime = this.GraphVM.ViewRightTime;
                    this.isDraggingToScroll = true;
                }
            }
        }

        private void TimeGraph_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                // Records the pointer x over the graph when the right button is down.
                this.lastwheelpoint2 = e.GetPosition(GraphCanvas).X;
            }
        }

        private void TimeGraph_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Dragging left moves the view to later times. Example: width 500, period 10 min
                // and a 50 px move left give 0.1 of 600000 ms, so one minute later. The result
                // passes through GraphVM.SearchBookmark before it becomes the new right time.
                if (e.LeftButton == MouseButtonState.Pressed && this.isDraggingToScroll)
                {
                    var nextpoint = e.GetPosition(GraphCanvas).X;
                    var movedpercent = (this.lastpos - nextpoint) / this.GraphCanvas.ActualWidth;
                    var newleftTime = this.lastTime.AddMilliseconds(this.GraphVM.ViewPeriod.TotalMilliseconds * movedpercent);
                    newleftTime = this.GraphVM.SearchBookmark(newleftTime);
                    this.GraphVM.ViewRightTime = newleftTime;
                    this.GraphCanvas.Navigator.QuoteDrive();
                    this.lastTime = newleftTime;
                    this.lastpos = nextpoint;
                }
            }
            catch (Exception ex)
            {
                IxdaRex.WPF.MainWindow.ExceptionHandler.FindAssistant(ex);
            }
        }

        private void TimeGraph_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Middle)
            {
                this.isMiddleDragging = false;
            }
            else if (e.ChangedButton == MouseButton.Left)
            {
                // A left release raises the mouse-up event with the collector and host IDs even
                // when no drag took place, then ends the drag.
                Action<string, int> timegraphMouseUpEvent = this.TimegraphMouseUpEvent;
                if (timegraphMouseUpEvent != null)
                    timegraphMouseUpEvent(this.GraphVM.Collector.CollectorID, this.GraphVM.Host.HostID);

                this.isDraggingToScroll = false;
            }
        }

        /// <summary>
        /// Each tick repeats the wheel step on the right time. When the count reaches zero the
        /// timer stops and a tooltip is scheduled at the last pointer point, so it appears once
        /// scrolling settles.
        /// </summary>
        private void OnWheelTimerTick(object sender, EventArgs args)
        {
            var oldtime = GraphVM.ViewRightTime;
            var newtime = oldtime.AddMinutes(wheeldirection);
            newtime = GraphVM.SearchBookmark(newtime);

            GraphVM.ViewRightTime = newtime;

            scrollItr--;
            if (scrollItr <= 0)
            {
                wheelTimer.Stop();
                ScheduleTooltip(GraphCanvas.LastMousePoint);
            }
        }

        private void TimeGraph_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            HidePopup();
            var mouseX = e.GetPosition(GraphCanvas).X;
            // The graph handles the wheel only over the time or jitter graph and only while the
            // shared scroll timer is idle. Otherwise the timer starts and the event is left for
            // the page's scroll viewer.
            if (TimeGraphBorder.IsMouseOver || JitterGraphBorder.IsMouseOver)
            {
                if (!ScrollTimer.IsEnabled)
                {
                    GraphCanvas.Navigator.QuoteDrive();
                    if (e.MiddleButton == MouseButtonState.Pressed)
                    {
                        // The wheel with the middle button held zooms. Example: a delta of 120
                        // shrinks the period by 8%, so 10 minutes lose 48 seconds. The period
                        // never drops below 5 seconds, and the license mode caps its upper end.
                        var change = TimeSpan.FromMilliseconds(GraphVM.ViewPeriod.TotalMilliseconds * (e.Delta / 1500f));

                        var newperiod = GraphVM.ViewPeriod - change;
                        if (newperiod.TotalSeconds < 5)
                            newperiod = TimeSpan.FromSeconds(5);
                        else
                        {
                            switch (GraphVM.EffectiveMode)
                            {
                                case LicenseStatusMode.NotActivated:
                                    if (newperiod.TotalHours > 48)
                                        newperiod = TimeSpan.FromHours(48);
                                    break;
                                case LicenseStatusMode.Trial:
                                    if (newperiod.TotalDays > 7)
                                        newperiod = TimeSpan.FromDays(7);
                                    break;
                                case LicenseStatusMode.SupporterEdition:
                                    if (newperiod.TotalMinutes > 10)
                                        newperiod = TimeSpan.FromMinutes(10);
                                    break;
                            }
                        }

                        // Keeps the time under the pointer at the same x. Example: width 400 and x
                        // 100 give pctleft 0.75. Period 10 min ending at 12:10 puts 12:02:30 under
                        // the pointer, which the left variable holds. A new period of 8 min ends
                        // at 12:08:30, and 12:02:30 stays a quarter of the way in.
                        var pctleft = 1 - mouseX / GraphCanvas.ActualWidth;
                        var left = GraphVM.ViewRightTime - TimeSpan.FromMilliseconds(pctleft * GraphVM.ViewPeriod.TotalMilliseconds);
                        var right = left + TimeSpan.FromMilliseconds(newperiod.TotalMilliseconds * pctleft);
                        right = GraphVM.SearchBookmark(right);

                        GraphVM.ViewPeriod = newperiod;

                        GraphVM.ViewRightTime = right;
                        // During a simultaneous left drag the anchor is reset, so the drag
                        // continues from the zoomed view without jumping.
                        if (e.LeftButton == MouseButtonState.Pressed)
                        {
                            lastTime = right;
                            lastpos = e.GetPosition(GraphCanvas).X;
                        }
                    }
                    else
                    {
                        if (wheelTimer == null)
                        {
                            wheelTimer = new DispatcherTimer();
                            wheelTimer.Interval = TimeSpan.FromMilliseconds(15);
                            wheelTimer.Tick += OnWheelTimerTick;
                        }

                        // A plain wheel turn scrolls. Example: 10 minutes over 600 px with a delta
                        // of 120 gives 2 minutes, divided by 6 into a 20-second step. The step is
                        // applied at once and twice more by the 15 ms timer, one minute in total.
                        var delta = (float)(GraphVM.ViewPeriod.TotalMinutes / GraphCanvas.ActualWidth) * e.Delta;
                        wheeldirection = delta / 6f;
                        var newtime = GraphVM.ViewRightTime.AddMinutes(wheeldirection);
                        newtime = GraphVM.SearchBookmark(newtime);
                        GraphVM.ViewRightTime = newtime;
                        scrollItr = 2;
                        wheelTimer.Start();
                    }

                    // Marked handled so the enclosing scroll viewer does not also scroll the page.
                    e.Handled = true;
                    return;
                }
            }

            ScrollTimer.Start();

            // Without a visible vertical scrollbar the page cannot scroll, so the event is
            // consumed here.
            if (summaryScrollViewer.ComputedVerticalScrollBarVisibility != Visibility.Visible)
            {
                e.Handled = true;
            }
        }

        private void OnHighlightChanged(CommandDictionary viewModel)
        {
            // The highlight appears at once. After 800 ms the flag is cleared and the rectangle
            // fades out over 50 ms. Each animation starts from the current opacity and replaces
            // the running one, so an interrupted fade does not jump.
            if (viewModel.IsHighlighted)
            {
                HighlightRectangle.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(HighlightRectangle.Opacity, 1, new Duration(TimeSpan.Zero)));
                highlightTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(800), DispatcherPriority.Normal, (s, args) =>
                {
                    highlightTimer?.Stop();
                    highlightTimer = null;
                    viewModel.IsHighlighted = false;
                    HighlightRectangle.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(HighlightRectangle.Opacity, 0, new Duration(TimeSpan.FromMilliseconds(50))));
                }, Dispatcher);
                highlightTimer.Start();
                return;
            }

            // A cleared highlight cancels the pending fade timer and hides the rectangle at once.
            highlightTimer?.Stop();
            highlightTimer = null;
            HighlightRectangle.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(HighlightRectangle.Opacity, 0, new Duration(TimeSpan.Zero)));
        }

        private void TimeGraph_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Row heights and label texts depend on the available size, so they are refreshed on
            // every resize.
            UpdateRouteGraphVisibility();
            UpdateJitterGraphVisibility();
            UpdatePacketLossLabels();
            UpdateLatencyAxisLabel();
        }

        /// <summary>
        /// Measures the long and short label texts once per process. The label is briefly aligned
        /// left and top so it sizes to its content, then set back to stretch. Afterwards the label
        /// shows the long text if it fits, the short one if that fits, and nothing otherwise.
        /// </summary>
        private void UpdateLatencyAxisLabel()
        {
            if (LatencyLabelFullSize == 0)
            {
                this.LatencyAxisLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                this.LatencyAxisLabel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                this.LatencyAxisLabel.Content = MemoryConverter.PublishGroup(30350);
                this.LatencyAxisLabel.UpdateLayout();
                LatencyLabelFullSize = this.LatencyAxisLabel.ActualWidth;

                this.LatencyAxisLabel.Content = MemoryConverter.PublishGroup(30375);
                this.LatencyAxisLabel.UpdateLayout();
                LatencyLabelSmallSize = this.LatencyAxisLabel.ActualWidth;

                this.LatencyAxisLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                this.LatencyAxisLabel.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                this.LatencyAxisLabel.UpdateLayout();
            }

            if (this.LatencyAxisLabel.ActualWidth >= LatencyLabelFullSize)
                this.LatencyAxisLabel.Content = MemoryConverter.PublishGroup(30350);
            else if (this.LatencyAxisLabel.ActualWidth >= LatencyLabelSmallSize)
                this.LatencyAxisLabel.Content = MemoryConverter.PublishGroup(30375);
            else this.LatencyAxisLabel.Content = string.Empty;
        }

        /// <summary>
        /// Shows or hides the packet-loss labels to match the setting. The cached widths are reset
        /// on either change, because a collapsed label measures zero and would poison the cache.
        /// The fit logic then matches UpdateLatencyAxisLabel.
        /// </summary>
        private void UpdatePacketLossLabels()
        {
            // only show packet loss labels if we want to see packet loss in the graph:
            if (this.timeGraph.DisplaySettings.GraphPacketLoss == false && this.PacketQualityLabel.Visibility == Visibility.Visible)
            {
                this.PacketQualityLabel.Visibility = Visibility.Collapsed;
                this.LostPackQaulityAxisMaxLabel.Visibility = Visibility.Collapsed;
                PLTextFullSize = 0;
                return;
            }
            else if (this.timeGraph.DisplaySettings.GraphPacketLoss == true && this.PacketQualityLabel.Visibility == Visibility.Collapsed)
            {
                this.PacketQualityLabel.Visibility = Visibility.Visible;
                this.LostPackQaulityAxisMaxLabel.Visibility = Visibility.Visible;
                PLTextFullSize = 0;
            }

            if (this.PacketQualityLabel.Visibility == Visibility.Collapsed)
            {
                return;
            }

            if (PLTextFullSize == 0)
            {
                this.PacketQualityLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                this.PacketQualityLabel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                this.PacketQualityLabel.Content = MemoryConverter.PublishGroup(30380);
                this.PacketQualityLabel.UpdateLayout();
                PLTextFullSize = this.PacketQualityLabel.ActualWidth;

                this.PacketQualityLabel.Content = MemoryConverter.PublishGroup(30407);
                this.PacketQualityLabel.UpdateLayout();
                PLTextSmallSize = this.PacketQualityLabel.ActualWidth;

                this.PacketQualityLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                this.PacketQualityLabel.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                this.PacketQualityLabel.UpdateLayout();
            }

            if (this.PacketQualityLabel.ActualWidth >= PLTextFullSize)
                this.PacketQualityLabel.Content = MemoryConverter.PublishGroup(30380);
            else if (this.PacketQualityLabel.ActualWidth >= PLTextSmallSize)
                this.PacketQualityLabel.Content = MemoryConverter.PublishGroup(30407);
            else this.PacketQualityLabel.Content = string.Empty;
        }

        private void miNewComment_Click(object sender, RoutedEventArgs e)
        {
            var commentTime = sentinelForTimePoint;
            // The dialog starts at the right-clicked time in local time. Its chosen time is
            // converted back to UTC for the stored comment.
            var dialog = new DiskStack(TimeZone.CurrentTimeZone.ToLocalTime(commentTime)) { Owner = IxdaRex.WPF.MainWindow.Instance };
            if (dialog.ShowDialog() == true)
            {
                var comment = new OutlineDictionary(dialog.colorInstance.ToUniversalTime(), dialog.mz.Text);
                UpdateComment(comment, CommentAction.Create);
            }
        }

        /// <summary>
        /// Runs the collector update on the thread pool. If it throws
        /// RequiresImportToStartException, the main window's AllocateMethod runs for the collector
        /// on the UI thread. The same update is retried only when that task runs to completion.
        /// </summary>
        void UpdateComment(IComment comment, CommentAction action)
        {
            _ = Task.Run(() =>
            {
                try
                {
                    GraphVM.Collector.UpdateComment(comment, action);
                }
                catch (RequiresImportToStartException)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        IxdaRex.WPF.MainWindow.Instance.AllocateMethod(GraphVM.Collector).ContinueWith(task =>
                        {
                            Dispatcher.BeginInvoke(new Action(() => UpdateComment(comment, action)), DispatcherPriority.Normal);
                        }, TaskContinuationOptions.OnlyOnRanToCompletion);
                    }), DispatcherPriority.Normal);
                }
            });
        }

        private void miEditComment_Click(object sender, RoutedEventArgs e)
        {
            // The found comment is edited in place, then sent as an update.
            var dialog = new DiskStack(sentinelMarker) { Owner = IxdaRex.WPF.MainWindow.Instance };
            if (dialog.ShowDialog() == true)
            {
                sentinelMarker.Date = dialog.colorInstance;
                sentinelMarker.Contents = dialog.mz.Text;
                UpdateComment(sentinelMarker, CommentAction.Update);
            }
        }

        private void miDeleteComment_Click(object sender, RoutedEventArgs e)
        {
            UpdateComment(sentinelMarker, CommentAction.Delete);
        }

        private void Hide_Clicked(object sender, RoutedEventArgs e)
        {
            HidePopup();
            // Hides any tooltip before calling ListDevice on the view model.
            GraphVM.ListDevice();
        }

        private void miShowTraceWindow_Click(object sender, RoutedEventArgs e)
        {
            IxdaRex.WPF.MainWindow.Instance.OpenTraceWindow(this.GraphVM.Collector, true);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Every render pass also triggers a redraw of all child canvases.
            SelectMenuItem();
        }

        /// <summary>
        /// Async void and re-posted to the UI thread when needed. With Magneto enabled, the
        /// indicator appears only on the summary page. It shows the collector's sentinel name, or
        /// "Anonymous", combined with the configuration name through StoreCollection.PublishGroup.
        /// With Magneto disabled, only the configuration label is set.
        /// </summary>
        private async void UpdateSentinelLabel()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(UpdateSentinelLabel), DispatcherPriority.Normal);
                return;
            }

            try
            {
                if (IxdaRex.WPF.MainWindow.Instance.IsMagnetoEnabled)
                {
                    MagnetoIndicator.Visibility = ForSummary ? Visibility.Visible : Visibility.Collapsed;
                    MagnetoIndicator.Text = MagnetoIndicator.Text = GraphVM.Collector.SentinelID != null
                        ? IxdaRex.WPF.MainWindow.Instance.Sentinels.FirstOrDefault(IsCollectorSentinel)?.Name ?? "Anonymous"
                        : "Anonymous";
                    var old = MagnetoIndicator.Text;
                    MagnetoIndicator.Text = StoreCollection.PublishGroup(old, MemoryConverter.PublishGroup(28466), await GraphVM.Collector.GetConfigurationNameAsync() ?? string.Empty);
                }
                else
                {
                    UpdateConfigurationLabel();
                }
            }
            catch (Exception ex)
            {
                IxdaRex.WPF.MainWindow.ExceptionHandler.FindAssistant(ex);
            }
        }

        /// <summary>
        /// Predicate for the sentinel lookup: matches on the collector's SentinelID.
        /// </summary>
        private bool IsCollectorSentinel(ClientSentinelInfo sentinel)
        {
            return sentinel.UniqueID == GraphVM.Collector.SentinelID;
        }
    }
}
