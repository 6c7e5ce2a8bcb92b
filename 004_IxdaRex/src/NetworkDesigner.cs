using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxdaRex
{
    /// <summary>
    /// Dashed lines and a bar that mark the focus range of the graph.
    /// </summary>
    class NetworkDesigner
    {
        /// <summary>
        /// Dashed line at the left edge of the focus range.
        /// </summary>
        private Line leftDashLine;
        /// <summary>
        /// Dashed line at the right edge of the focus range.
        /// </summary>
        private Line rightDashLine;
        /// <summary>
        /// The bar along the focus range.
        /// </summary>
        private Rectangle focusBar;
        /// <summary>
        /// The parent <see cref="IxdaRex.ContextSettings"/>.
        /// </summary>
        private ContextSettings parentGraph;
        /// <summary>
        /// Last focus edges applied, without the 1 px shift. Positions are only written when an
        /// edge moves, and both start at 0, so an edge at 0 on the first pass writes nothing.
        /// </summary>
        private double curDashLeft;
        private double curDashRight;

        /// <summary>
        /// Adds both dashed lines and the bar to the parent canvas at once. PublishGroup takes them
        /// out again; until it runs they stay on the canvas.
        /// </summary>
        public NetworkDesigner(ContextSettings parentGraph)
        {
            this.parentGraph = parentGraph;
            // Initialise the vertical dashed lines and bar
            this.leftDashLine = new Line();
            this.leftDashLine.Stroke = ProcessStream.PublishGroup(CoreLib.MenuItemToken.handlerInitialized);
            this.leftDashLine.StrokeThickness = 2;
            // Dash and gap lengths are multiples of the stroke thickness, so 2,2 at thickness 2
            // gives 4 px dashes and 4 px gaps.
            this.leftDashLine.StrokeDashArray = new DoubleCollection(new double[] { 2, 2 });
            this.leftDashLine.Opacity = 1;
            this.rightDashLine = new Line();
            this.rightDashLine.Stroke = ProcessStream.PublishGroup(CoreLib.MenuItemToken.handlerInitialized);
            this.rightDashLine.StrokeDashArray = new DoubleCollection(new double[] { 2, 2 });
            this.rightDashLine.StrokeThickness = 2;
            this.rightDashLine.Opacity = 1;

            // Initialise the bar
            this.focusBar = new Rectangle();
            this.focusBar.Fill = ProcessStream.PublishGroup(CoreLib.MenuItemToken.handlerInitialized);
            // Only the height is fixed; the width follows the focus width in NavigateControl.
            this.focusBar.Height = 7;

            this.parentGraph.Children.Add(this.leftDashLine);
            this.parentGraph.Children.Add(this.rightDashLine);
            this.parentGraph.Children.Add(this.focusBar);

            // Z-index 10 keeps the markers above children left at the default 0, such as the
            // latency scale lines and their labels.
            Panel.SetZIndex(this.leftDashLine, 10);
            Panel.SetZIndex(this.rightDashLine, 10);
            Panel.SetZIndex(this.focusBar, 10);
        }

        public void PublishGroup()
        {
            // Remove from parent
            this.parentGraph.Children.Remove(this.leftDashLine);
            this.parentGraph.Children.Remove(this.rightDashLine);
            this.parentGraph.Children.Remove(this.focusBar);
        }

        public void QuoteDrive()
        {
            this.leftDashLine.Visibility = Visibility.Hidden;
            this.rightDashLine.Visibility = Visibility.Hidden;
            this.focusBar.Visibility = Visibility.Hidden;
        }

        public void NavigateControl()
        {
            Rect p = this.parentGraph.FocusRect;

            // Y2 doubles as the cached height. Both lines run from y 0 to the focus height and are
            // always set together, so checking one is enough.
            if (p.Height != this.leftDashLine.Y2)
            {
                this.leftDashLine.Y2 = p.Height;
                this.rightDashLine.Y2 = p.Height;
            }

            if (p.Width != this.focusBar.Width)
            {
                this.focusBar.Width = p.Width;
            }

            // Move to left if updated
            if (p.Left != this.curDashLeft)
            {
                // The left line and the bar sit 1 px right of the focus edge, so a focus left of
                // 40 puts them at 41.
                Canvas.SetLeft(this.leftDashLine, p.Left + 1);
                Canvas.SetLeft(this.focusBar, p.Left + 1);
                this.curDashLeft = p.Left;
            }

            // Move it to right if updated
            if (p.Right != this.curDashRight)
            {
                // Same 1 px shift as the left edge, so both lines keep the same offset from the
                // focus range.
                Canvas.SetLeft(this.rightDashLine, p.Right + 1);
                this.curDashRight = p.Right;
            }
        }
    }
    /// <summary>
    /// Grids that don't move when using a translate transform.
    /// </summary>
    public class StubSite : Canvas
    {
        private Pen stickyGridPen;
        private MenuList parentGraph;
        private Typeface fontFamily;
        private double fontSize;
        private const double tickLength = 3.0;
        private Dictionary<string, TextBlock> existingLayout = new Dictionary<string, TextBlock>();
        private Dictionary<Seldevel.Model.IComment, Polygon> existingHistoryMarkers = new Dictionary<Seldevel.Model.IComment, Polygon>();
        private Dictionary<string, FormattedText> layoutCache = new Dictionary<string, FormattedText>();
        private int cleanUpCount;


        public StubSite(Typeface fontFamily, double fontSize, MenuList parent)
        {
            // This Parent is the graph and hides the element's own logical Parent within this
            // class.
            this.Parent = parent;
            this.fontFamily = fontFamily;
            this.fontSize = fontSize;
            this.ClipToBounds = true;
            // Frozen so the same pen can be reused across render passes without change tracking.
            this.stickyGridPen = new Pen(Brushes.Black, 1);
            this.stickyGridPen.Freeze();
            RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);
        }

        /// <summary>
        /// One brush shared by every label and every cached text of this class.
        /// </summary>
        private static Brush LabelBrush = ProcessStream.PublishGroup(CoreLib.MenuItemToken.nameMap);

        public MenuList Parent
        {
            get { return this.parentGraph; }
            set { this.parentGraph = value; }
        }

        public Typeface PublishGroup
        {
            get { return this.fontFamily; }
            set { this.fontFamily = value; }
        }

        public double QuoteDrive
        {
            get { return this.fontSize; }
            set { this.fontSize = value; }
        }

        /// <summary>
        /// Draw the vertical grids.
        /// </summary>
        private void DrawVerticalLine(DrawingContext dc, Pen pen, double X, double Y, double height)
        {
            Point p1 = new Point(X, Y);
            Point p2 = new Point(X, Y + height);

            dc.DrawLine(pen, p1, p2);
        }

        /// <summary>
        /// Cached entries keep the typeface, size and culture they were created with. Later changes
        /// to PublishGroup or QuoteDrive do not rebuild them.
        /// </summary>
        private FormattedText GetFormattedText(string text)
        {
            FormattedText ft = null;

            // Keep the layout
            if (!this.layoutCache.TryGetValue(text, out ft))
            {
                // The whole cache is dropped rather than trimmed. With 101 entries held, the next
                // new text clears it before it is added.
                if (this.layoutCache.Count > 100)
                {
                    this.layoutCache.Clear();
                }

                ft = new FormattedText(
                    text,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    this.PublishGroup,
                    this.QuoteDrive,
                    LabelBrush);

                this.layoutCache.Add(text, ft);
            }

            return ft;
        }

        /// <summary>
        /// Draw the time axis labels.
        /// </summary>
        private void DrawLabel(DrawingContext dc, string text, double X, double Y)
        {
            Point point = new Point(X, Y);
            FormattedText ft = GetFormattedText(text);

            dc.DrawText(ft, point);
        }

        /// <summary>
        /// Measures the given text using the parent graph.
        /// </summary>
        /// <remarks>
        /// We can call this from within a render pass safely.
        /// </remarks>
        public double DisableDatabase(string text)
        {
            double x = 0.0d;
            double y = 0.0d;
            // Only the measured width is returned; the height output is discarded.
            this.Parent.ListDevice(text, out x, out y);

            return x;
        }

        /// <summary>
        /// Invalidates this control to force a redraw during the render pass.
        /// </summary>
        /// <remarks>
        /// We can call this within a render pass safely.
        /// </remarks>
        public void UncheckPane()
        {
            this.InvalidateVisual();
        }

        /// <summary>
        /// Renders the grid.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Drawn first so the tick marks drawn later in this pass land on top of it. Child
            // elements still render above anything drawn here.
            this.DrawPickHighlight(dc);

            //////////////////
            // Grids on TimeAxis
            //////////////////

            // Get the horizontal labels
            int availableWidth = (int)this.ActualWidth;

            // Width is truncated to whole pixels, so 399.7 becomes 399. Ticks are laid out for
            // that width, with DisableDatabase measuring label text.
            CoreLib.ReferenceInfo[] ticksH = this.Parent.GraphVM.TickMarks.CreateLabels(this.DisableDatabase, availableWidth);

            List<Seldevel.Model.IComment> filteredHistory = this.Parent.GraphVM.OrderFunction(true);

            // Hide as a first step - ready for any that are reused in the next loop
            foreach (var visual in this.Children)
            {
                ((FrameworkElement)visual).Visibility = Visibility.Hidden;
            }

            // Place the history markers
            foreach (Seldevel.Model.IComment item in filteredHistory)
            {
                // Only comments dated inside the view get a marker, with both ends inclusive. The
                // rest stay hidden and become candidates for removal.
                if (item.Date <= this.Parent.GraphVM.ViewRightTime)
                    if (item.Date >= this.Parent.GraphVM.ViewLeftTime)
                    {
                        double X = this.Parent.ProcessView(this, item.Date);

                        UpdateHistoryMarker(item, X);
                    }
            }
            foreach (CoreLib.ReferenceInfo tickH in ticksH)
            {
                // The tick is drawn at X plus MarkOffset and runs 3 px down from the top. Its
                // label is placed at X without the offset.
                this.DrawVerticalLine(dc, this.stickyGridPen, tickH.X + tickH.MarkOffset,
                    0, tickLength);

                // Make a TextBlock for this value, or resuse one
                UpdateTickLabel(tickH);
            }

            // Remove any hidden visuals - doing it in blocks should help performance
            // We don't do this every render pass so there is some delay in this
            // happening
            this.RemoveHiddenChildren();
        }

        /// <summary>
        /// Removal runs only on the pass after one that counted more than 20 hidden children. The
        /// count covers a single pass because it is reset on every call. With 25 hidden, the next
        /// pass removes them and leaves the count at 0, so up to 20 hidden elements can stay
        /// indefinitely.
        /// </summary>
        private void RemoveHiddenChildren()
        {
            bool cleanUpOn = false;
            if (this.cleanUpCount > 20)
            {
                cleanUpOn = true;
            }
            this.cleanUpCount = 0;

            // Walks backwards so removing a child does not shift the ones still to be visited.
            for (int i = this.Children.Count - 1; i >= 0; i--)
            {
                FrameworkElement visual = (FrameworkElement)Children[i];
                if (visual.Visibility == Visibility.Hidden)
                {
                    if (cleanUpOn)
                    {
                        Children.Remove(visual);
                        if (visual as TextBlock != null)
                        {
                            // The dictionary entry must go with the element. Otherwise a later
                            // lookup would return an element no longer on the canvas, and it would
                            // never show.
                            this.existingLayout.Remove(((TextBlock)visual).Text);
                        }
                        else if (visual as Polygon != null)
                        {
                            // if it is a polygon we are tagging we use the tag to track
                            var comment = (Seldevel.Model.IComment)visual.Tag;
                            this.existingHistoryMarkers.Remove(comment);
                        }
                    }
                    else
                    {
                        this.cleanUpCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Labels are keyed by text, so two ticks with the same label in one pass share one
        /// TextBlock, and the later tick's position wins.
        /// </summary>
        private void UpdateTickLabel(CoreLib.ReferenceInfo tick)
        {
            TextBlock blk = null;

            // keep the TextBlocks
            if (!this.existingLayout.TryGetValue(tick.Label, out blk))
            {
                blk = new TextBlock();
                blk.Foreground = StubSite.LabelBrush;
                blk.IsHitTestVisible = false;
                blk.Text = tick.Label;
                Children.Add(blk);

                // The reuse branch casts RenderTransform back to TranslateTransform, so it must
                // not be replaced by another transform type.
                blk.RenderTransform = new TranslateTransform(tick.X, 0);
                this.existingLayout.Add(tick.Label, blk);
            }
            else
            {
                ((TranslateTransform)blk.RenderTransform).X = tick.X;
                blk.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Markers are keyed by the comment object. Tag is what RemoveHiddenChildren uses to drop
        /// the dictionary entry.
        /// </summary>
        private void UpdateHistoryMarker(Seldevel.Model.IComment comment, double X)
        {
            Polygon mkr = null;

            // keep the history markers
            if (!this.existingHistoryMarkers.TryGetValue(comment, out mkr))
            {
                mkr = new Polygon();
                mkr.SetValue(Canvas.ZIndexProperty, -100); // Make sure the history markers are behind the lines
                mkr.Fill = Brushes.Red;
                mkr.StrokeThickness = 0;
                mkr.ToolTip = comment.Contents;
                mkr.HorizontalAlignment = HorizontalAlignment.Left;
                mkr.VerticalAlignment = VerticalAlignment.Center;
                // A triangle with its apex at X on the top edge and a 20 px wide base 15 px below.
                mkr.Points = new PointCollection { new Point(0, 0), new Point(-10, 15), new Point(10, 15) };

                mkr.RenderTransform = new TranslateTransform(X, 0);

                int i = Children.Add(mkr);
                this.existingHistoryMarkers.Add(comment, mkr);

                mkr.Tag = comment;
            }
            else
            {
                ((TranslateTransform)mkr.RenderTransform).X = X;
                mkr.Visibility = Visibility.Visible;
                // The tooltip is reassigned only when the contents differ; Object.Equals also
                // handles null on either side.
                if (!Object.Equals(mkr.ToolTip, comment.Contents))
                {
                    mkr.ToolTip = comment.Contents;
                }
            }
        }

        private void DrawPickHighlight(DrawingContext dc)
        {
            // Only in Fixed mode, filling FindAction's rectangle with no outline.
            if (this.Parent.colorInstance.InteractionMode == CoreLib.BitmapQueue.PackageCollection.Fixed)
            {
                var rect = this.Parent.FindAction(this);
                dc.DrawRectangle(ProcessStream.PublishGroup(CoreLib.MenuItemToken.handlerInitialized), null, rect);
            }
        }

    }
    /// <summary>
    /// Basic data to decide if we should flush the render context.
    /// </summary>
    /// <remarks>
    /// We use a class to better handle nulls.
    /// </remarks>
    public class NodeType
    {
        public Rect colorInstance;
        public Rect nextAddress;
        public Rect rootNode;
        public bool sh;
        public CoreLib.CommandDictionary.QueueSerializer si;

        public double VertUnitsPerMs { get; set; }
        public double VertTotalMs { get; set; }
        public Size CanvasSize { get; set; }

        /// <summary>
        /// Recomputes the scale and band rectangles only when the canvas size or the scale maximum
        /// changed. sh reports whether this call did so, and it is reset on every call.
        /// </summary>
        public void PublishGroup(ContextSettings canvas, MenuList graph)
        {
            Seldevel.Settings.ISharedSettings sharedSettings = graph.DisplaySettings.BaseConfiguration.Shared;
            Size size = canvas.DisableDatabase;
            this.sh = false;

            // We have to flush on any related setting change - does not need to run to completion
            // It can not compare settings as it is run on a worker thread
            if (!size.Equals(this.CanvasSize) || graph.LatencyScaleMax != graph.GraphVM.SaveServer())
            {
                this.sh = true;
                graph.LatencyScaleMax = graph.GraphVM.SaveServer();
                graph.MaxPktLossPc = graph.DisplaySettings.LostPacketPc;
                this.si = graph.GraphVM.ViewLine(graph.DisplaySettings, (float)canvas.ActualHeight);
                this.CanvasSize = size;
                this.VertTotalMs = graph.LatencyScaleMax - graph.LatencyScaleMin;
                // Pixels per millisecond of latency: a 300 px canvas over a 0 to 600 ms scale
                // gives 0.5. A zero range gives infinity or NaN, since the division is in double.
                this.VertUnitsPerMs = canvas.ActualHeight / this.VertTotalMs;

                // Three bands from the top: rootNode for critical, nextAddress for warn below it,
                // colorInstance for the rest. With height 300, scale 0 to 400, critical 200 and
                // warn 100, they span 0 to 150, 150 to 225 and 225 to 300.
                this.colorInstance = new Rect(0, 0, canvas.ActualWidth, canvas.ActualHeight);
                this.nextAddress = new Rect(0, 0, canvas.ActualWidth, 0);
                this.rootNode = new Rect(0, 0, canvas.ActualWidth, 0);

                double top = 0.0;

                float diffLatency = canvas.QuoteDrive - canvas.NavigateControl;

                // Thresholds come from the shared settings and are taken relative to the scale
                // minimum.
                double CritRectHeight = this.CalculateRectHeight(sharedSettings.LatencyLevelCritical - canvas.NavigateControl, diffLatency, canvas.ActualHeight, this.rootNode.Y);
                this.rootNode.Height = CritRectHeight;
                top = this.rootNode.Height;

                this.nextAddress.Y = top;
                double WarnRectHeight = this.CalculateRectHeight(sharedSettings.LatencyLevelWarn - canvas.NavigateControl, diffLatency, canvas.ActualHeight, this.nextAddress.Y);
                this.nextAddress.Height = WarnRectHeight;
                top += this.nextAddress.Height;

                // If the upper bands fill the canvas, colorInstance keeps the full-canvas
                // rectangle set above.
                if (top < canvas.ActualHeight)
                {
                    // only expand down
                    this.colorInstance.Y = top;
                    this.colorInstance.Height = canvas.ActualHeight - top;
                }
            }
        }

        /// <summary>
        /// Calculate the height of a rect.
        /// </summary>
        private double CalculateRectHeight(double latency, float diff, double actualHeight, double Y)
        {
            // Distance in pixels from Y down to the level, which sits (1 - latency / diff) *
            // height from the top. A level above the scale or a NaN input gives 0, and a level
            // above Y is clamped to 0.
            if (!(latency <= diff))
            {
                return 0.0;
            }
            else
            {
                return Math.Max(0.0, ((1 - (latency / (diff))) * actualHeight) - Y);
            }
        }
    }

    /// <summary>
    /// A visual with a ton of content - all drawn in <see
    /// cref="ContextSettings.OnRender"/>.
    /// </summary>
    public class ContextSettings : Canvas
    {
        /// <summary>
        /// The tooltip is only built on the first read of PublishGroup.
        /// </summary>
        private readonly Lazy<ToolTip> hoverInfoLazy = new Lazy<ToolTip>(() => new ToolTip());
        private float latencyLevelCrit = 200;
        private float latencyLevelWarn = 100;
        private Rect focusRect;
        private bool showLatencyLevels;
        private PathTable navigator;
        private Point lastMousePoint;
        private ControlHelper quickLiveScroll;
        private MenuList parentTimeGraph;
        private bool showLatencyLines = true;
        private StubSet dataRenderer;
        private NetworkDesigner focusMarkers;
        private List<AddinTable> latencyLines = new List<AddinTable>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ContextSettings"/> class.
        /// </summary>
        public ContextSettings(MenuList graph)
        {
            // Clipping keeps marker triangles and extended scale lines inside the canvas.
            this.ClipToBounds = true;
            this.SnapsToDevicePixels = true;
            this.ParentTimeGraph = graph;

            // Aliased edges with pixel snapping keep the thin lines on whole device pixels without
            // antialiasing.
            RenderOptions.SetEdgeMode(this, System.Windows.Media.EdgeMode.Aliased);
            this.focusMarkers = new NetworkDesigner(this);
            this.Navigator = new PathTable(this);
            this.QuickLiveScroll = new ControlHelper(this);
            this.QuickLiveScroll.QuoteDrive += new Action(this.HandleQuickLiveScroll);
        }
        public static readonly Color colorInstance = ProcessStream.QuoteDrive(CoreLib.MenuItemToken.uriInstance);
        public static readonly Color nextAddress = ProcessStream.QuoteDrive(CoreLib.MenuItemToken.previousCancel);
        public static readonly Color rootNode = ProcessStream.QuoteDrive(CoreLib.MenuItemToken.uriSet);
        public static readonly Color nameAvailable = ProcessStream.QuoteDrive(CoreLib.MenuItemToken.activeLock);
        public static readonly Color queryHandle = ProcessStream.QuoteDrive(CoreLib.MenuItemToken.nameDisposed);
        public static readonly Color versionHeader = ProcessStream.QuoteDrive(CoreLib.MenuItemToken.firstQuery);

        private Lazy<ToolTip> hoverInfo
        {
            get { return this.hoverInfoLazy; }
        }

        public ToolTip PublishGroup
        {
            get { return this.hoverInfo.Value; }
        }

        /// <summary>
        /// QuoteDrive and NavigateControl are the graph's scale maximum and minimum, read live on
        /// every access.
        /// </summary>
        public float QuoteDrive
        {
            get { return ParentTimeGraph.LatencyScaleMax; }
        }

        public float NavigateControl
        {
            get { return ParentTimeGraph.LatencyScaleMin; }
        }

        /// <summary>
        /// sh and si on these bounds change only in NodeType.PublishGroup.
        /// </summary>
        public NodeType AllocateFile
        {
            get { return this.ParentTimeGraph.Bounds; }
        }

        public float FindXmlFile
        {
            get { return ParentTimeGraph.MaxPktLossPc; }
        }

        /// <summary>
        /// A new size value on every read; NodeType compares it with the stored size to decide on a
        /// flush.
        /// </summary>
        public Size DisableDatabase
        {
            get { return new Size(this.ActualWidth, this.ActualHeight); }
        }

        /// <summary>
        /// Gets or sets the latency level crit.
        /// </summary>
        /// <value>The latency level crit.</value>
        public float LatencyLevelCrit
        {
            get { return this.latencyLevelCrit; }
            set { this.latencyLevelCrit = value; }
        }

        /// <summary>
        /// Gets or sets the latency level warn.
        /// </summary>
        /// <value>The latency level warn.</value>
        public float LatencyLevelWarn
        {
            get { return this.latencyLevelWarn; }
            set { this.latencyLevelWarn = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the latency lines.
        /// </summary>
        /// <value><c>true</c> if show latency lines; otherwise, <c>false</c>.</value>
        public bool ShowLatencyLines
        {
            get { return this.showLatencyLines; }
            set { this.showLatencyLines = value; }
        }

        public Rect FocusRect
        {
            get { return this.focusRect; }
            private set { this.focusRect = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show latency levels.
        /// </summary>
        /// <value><c>true</c> if show latency levels; otherwise, <c>false</c>.</value>
        public bool ShowLatencyLevels
        {
            get { return this.showLatencyLevels; }
            set { this.showLatencyLevels = value; }
        }

        /// <summary>
        /// Gets the <see cref="IxdaRex.PathTable"/> object of this visual.
        /// </summary>
        public PathTable Navigator
        {
            get { return this.navigator; }
            private set { this.navigator = value; }
        }

        /// <summary>
        /// Gets or sets the last mouse point.
        /// </summary>
        /// <value>The last mouse point.</value>
        public Point LastMousePoint
        {
            get { return this.lastMousePoint; }
            set { this.lastMousePoint = value; }
        }

        /// <summary>
        /// Gets the quick live scroll handler.
        /// </summary>
        public ControlHelper QuickLiveScroll
        {
            get { return this.quickLiveScroll; }
            private set { this.quickLiveScroll = value; }
        }

        /// <summary>
        /// Gets the parent <see cref="IxdaRex.MenuList"/>.
        /// </summary>
        public MenuList ParentTimeGraph
        {
            get { return this.parentTimeGraph; }
            private set { this.parentTimeGraph = value; }
        }

        private void HandleQuickLiveScroll()
        {
            this.ParentTimeGraph.GraphVM.IncreasePlugin();
        }

        /// <summary>
        /// Invalidate the visual so it refreshes on next draw.
        /// </summary>
        public void QuoteBookmark()
        {
            this.InvalidateVisual();
        }

        /// <summary>
        /// Updates the latency scale lines and their labels.
        /// </summary>
        private void UpdateLatencyLines()
        {
            // The lines are reconciled only in a pass where the bounds were just recomputed;
            // otherwise they keep their last positions.
            if (this.AllocateFile.sh)
            {
                var settings = this.AllocateFile.si;

                AddinTable latencyLevel;
                // Surplus lines are taken from the front, and both their visuals leave the canvas.
                // The list cannot be empty here, since its count exceeds a non-negative number.
                while (this.latencyLines.Count > settings.LatencyHeights.Count)
                {
                    latencyLevel = this.latencyLines.First();
                    latencyLevel.PublishGroup(this);
                    this.latencyLines.Remove(latencyLevel);
                }

                for (int i = this.latencyLines.Count; i < settings.LatencyHeights.Count; i++)
                {
                    this.latencyLines.Add(new AddinTable(this));
                }

                for (int i = 0; i < settings.LatencyHeights.Count; i++)
                {
                    // Line i stands for i + 1 increments, so an increment of 50 with three heights
                    // gives 50, 100 and 150.
                    float l = (i + 1) * settings.LatencyIncrement;
                    this.latencyLines[i].NavigateControl(l, 0, settings.LatencyHeights[i], this.ActualWidth, settings.FormatString);
                }
            }
        }

        /// <summary>
        /// Creates the data renderer on first use and updates it.
        /// </summary>
        private void RenderData()
        {
            // The renderer is built and attached to this canvas only on the first render.
            if (this.dataRenderer == null)
            {
                this.dataRenderer = new StubSet(this.ParentTimeGraph.GraphVM);
                this.dataRenderer.FindXmlFile(this);
            }

            this.dataRenderer.UnregisterPlugin();
        }

        /// <summary>
        /// Renders the contents.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Refreshed first because focusMarkers.NavigateControl reads FocusRect later in this
            // pass.
            this.FocusRect = this.ParentTimeGraph.FindAction(this);

            // Do not change this order.
            this.RenderData();
            this.UpdateLatencyLines();

            this.Navigator.NavigateControl();
            this.focusMarkers.NavigateControl();
        }
    }

    /// <summary>
    /// Class that represents both a latency scale line
    /// and its <see cref="System.Windows.Controls.TextBlock"/>.
    /// </summary>
    class AddinTable
    {
        public Line colorInstance;
        public TextBlock sx;
        public double sy;
        public float sz;
        private const double LineExtension = 5.0;
        private static Brush lineBrush = ProcessStream.PublishGroup(CoreLib.MenuItemToken.colorCount);
        private static Brush textBrush = ProcessStream.PublishGroup(CoreLib.MenuItemToken.dataPosition);

        /// <summary>
        /// Adds the line and its label to the parent at once; PublishGroup removes both.
        /// </summary>
        public AddinTable(Canvas parent)
        {
            this.colorInstance = new Line();
            this.colorInstance.Stroke = AddinTable.lineBrush;
            this.colorInstance.StrokeThickness = 1;
            this.sx = new TextBlock();
            this.sx.Foreground = AddinTable.textBrush;
            parent.Children.Add(this.colorInstance);
            int i = parent.Children.Add(this.sx);
        }

        public void PublishGroup(Canvas parent)
        {
            parent.Children.Remove(this.colorInstance);
            parent.Children.Remove(this.sx);
        }

        /// <summary>
        /// Hides only the line; the label stays visible.
        /// </summary>
        public void QuoteDrive()
        {
            this.colorInstance.Visibility = Visibility.Hidden;
        }

        public void NavigateControl(float latency, double X, double Y, double widthOfCanvas, string formatString)
        {
            // The line runs 5 px past the canvas width, so a width of 400 gives an X2 of 405.
            widthOfCanvas += AddinTable.LineExtension;
            if (this.colorInstance.X2 != widthOfCanvas)
            {
                this.colorInstance.X2 = widthOfCanvas;
            }

            // sy and sz cache the last position and value and start at 0, so a first call with Y 0
            // or latency 0 writes nothing.
            if (Y != this.sy)
            {
                this.sy = Y;
                Canvas.SetTop(this.colorInstance, Y);
                Canvas.SetTop(this.sx, Y);
            }

            // The text is rebuilt only when the latency changes, so a new format string alone does
            // not update it.
            if (this.sz != latency)
            {
                this.sx.Text = OptionsDesigner.PublishGroup(String.Format(formatString, latency),
                                                             MemoryConverter.PublishGroup(18671));
                this.sz = latency;
            }
        }
    }

    public class PackageAttribute
    {
        public bool colorInstance;
        public int tc;
        public int nextAddress;
        public int rootNode;
        public byte[] td;
        public int nameAvailable;
        public int queryHandle;

        /// <summary>
        /// Resets the flag and three ints; td, nameAvailable and queryHandle keep their values.
        /// </summary>
        public void PublishGroup()
        {
            this.colorInstance = false;
            this.tc = 0;
            this.rootNode = 0;
            this.nextAddress = 0;
        }
    }
}
