/*
 * Draws a complete route report onto one NGraphics canvas: a header of labels and a latency
 * legend, a table of hop rows with a per-row latency and packet-loss strip, one time graph per hop
 * graph, a list of dated comments, and a footer. GenerateEditor first adds up each section's
 * height from the overridable height methods and asks the caller's ResourceSerializer for a canvas
 * of that total height. It then draws the sections top to bottom, translating the origin down by
 * each section's height so every drawer works from y = 0. The trackMargin field is shared between
 * calls: DisposeProcess re-measures it from text before each graph, and every graph layer offsets
 * by it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NGraphics;
using Seldevel.Model;
using Seldevel.ViewModel;
using Seldevel.Licensing;
using LocalizationResources;
using Seldevel.Settings;

namespace CoreLib
{
	public partial class GroupDesigner
	{
		/// <summary>
		/// Point size of axisLabelFont; header values use the larger 13-point headerValueFont.
		/// </summary>
		private const int fontPoints = 12;
		/// <summary>
		/// Margins around each time graph's plot area. CloseComponent shows the roles: nextAddress
		/// is the left margin, rootNode the right, nameAvailable the top, and colorInstance is
		/// measured up from the bottom.
		/// </summary>
		public ControlSerializer trackMargin;
		/// <summary>
		/// Canvas factory passed to GenerateEditor, which calls it once with the page width and the
		/// summed height of all sections.
		/// </summary>
		public delegate ICanvas ResourceSerializer (double width, double height);
		/// <summary>
		/// Shared static font for nearly all labels. ConnectionSite.AllocateFile picks Helvetica or
		/// Arial at the same size.
		/// </summary>
		public static Font axisLabelFont = ConnectionSite.AllocateFile ? new Font ("Helvetica", fontPoints) : new Font ("Arial", fontPoints);

		/// <summary>
		/// BucketWidth divides bucket numbers into x positions. LatencyBarInset is the height of a
		/// latency bar. DashLength is the grid dash length. The three heights are what the
		/// overridable size methods return.
		/// </summary>
		private const double CommentMarkerRed = 1.0, BucketWidth = 1.0, LatencyBarInset = 2.0, DashLength = 7.0, RowHeight = 22.0, HeaderHeight = 66.0, FooterHeight = 22.0;
		/// <summary>
		/// Supplies the graphs, the summary flag and the license mode used by the footer.
		/// </summary>
		private AddinManager viewModel; 
		/// <summary>
		/// Supplies table rows, target host, focus times, maximum route latency and the summary-row
		/// flag.
		/// </summary>
		private QueueList routeData; 
		public static Font headerValueFont = ConnectionSite.AllocateFile ? 
			                           new Font ("Helvetica", 13) : 
			                           new Font ("Arial", 13);

		/// <summary>
		/// Latency warn and critical levels and packet-loss scale, read by the header legend, graph
		/// bands, bars and table strip.
		/// </summary>
		private DisplaySettings displaySettings;
		private XmlFileScope fileScope;
		/// <summary>
		/// Pairs a column definition with its display state (name, index, width). SelectMenuItem
		/// builds these and every cell drawer reads them.
		/// </summary>
		protected class PartitionTable
		{
			private ColumnDef definition;

			public ColumnDef Definition {
				get { return this.definition; }
				set { this.definition = value; }
			}

			private Seldevel.ViewModel.ColumnDisplayState displayState;

			public Seldevel.ViewModel.ColumnDisplayState DisplayState {
				get { return this.displayState; }
				set { this.displayState = value; }
			}

		}

		/// <summary>
		/// Takes its graph source and display settings from fileScope, and its rows and times from
		/// routeData.
		/// </summary>
		public GroupDesigner (XmlFileScope fileScope, QueueList routeData)
		{
			var margins = default (ControlSerializer);
			SolutionToken.PublishGroup (ref margins);
			// All four margins start at 20. DisposeProcess overwrites them from text metrics
			// before each graph is drawn, so these values hold only until the first graph.
			margins.colorInstance = 20;
			margins.nameAvailable = 20;
			margins.nextAddress = 20;
			margins.rootNode = 20;
			this.trackMargin = margins;
			this.routeData = routeData;
			this.fileScope = fileScope;
			this.viewModel = this.fileScope.TgvmCollection;
			this.displaySettings = this.fileScope.DisplaySettings;
		}

		/// <summary>
		/// Table height is the row height times the hop count plus two rows: one for the column
		/// header and one for the summary row SelectMenuItem may add below the last hop. For
		/// example, 5 hops at 22 gives 7 × 22 = 154.
		/// </summary>
		public double FreeSelection ()
		{
			return (this.routeData.RowCount + 2) * this.IncreasePlugin ();
		}
		/// <summary>
		/// Builds the whole report. Every height must be known before createCanvas is called,
		/// because the canvas is created once at its final size.
		/// </summary>
		public void GenerateEditor (double width, double graphHeight, BitmapTable columnDefinitions, SelectionDictionary columnStates, ResourceSerializer createCanvas)
		{
			var graphs = this.viewModel.DeleteBitmap ();
			// Graphs are stacked top to bottom in hop order.
			var orderedGraphs = graphs.OrderBy (graph => graph.HopNumber).ToList ();

			var commentsHeight = 0.0;
			// With no graphs, the comment list stays at this default and adds no height. Otherwise
			// comments come only from the first graph after ordering.
			List<IComment> comments = LineEditor.colorInstance;
			if (orderedGraphs.Count > 0) {
				comments = orderedGraphs [0].OrderFunction (true);
				// Each comment gets a 22-unit line, the same step the drawing loop below
				// translates by.
				commentsHeight = comments.Count * 22.0;
			}

			var headerHeight = this.NavigateControl ();
			var tableHeight = this.FreeSelection ();
			var graphsHeight = orderedGraphs.Count * graphHeight;
			var footerHeight = this.FindXmlFile ();
			// Worked total: header 66 + table (3 + 2) × 22 = 110 + two graphs × 150 = 300 + footer
			// 22 + two comments × 22 = 44 gives 542.
			var totalHeight = headerHeight + tableHeight + graphsHeight + footerHeight + commentsHeight;

			var canvas = createCanvas (width, totalHeight);
			// The page background is filled inside a saved state so the brush setup does not carry
			// over to the sections.
			canvas.SaveState ();
			CanvasEx.FillRectangle (canvas, 0, 0, width, totalHeight, DockingPaneStream.PublishGroup (MenuItemToken.wrapperPosition));
			canvas.RestoreState ();
			// The header draws at the origin. After each section the origin moves down by that
			// section's height, so the next drawer starts at y = 0.
			this.AllocateFile (canvas, new Size (width, headerHeight));
			canvas.Translate (0, headerHeight);
			this.SelectMenuItem (canvas, new Size (width, tableHeight), columnDefinitions, columnStates);
			canvas.Translate (0, tableHeight);
			for (var graphIndex = 0; graphIndex < orderedGraphs.Count; graphIndex++) {
				// Each graph gets a band graphHeight tall and the full page width. Its margins and
				// plot area are worked out inside DeleteBitmap.
				this.DeleteBitmap (orderedGraphs.ElementAt (graphIndex), canvas, new Size (width, graphHeight));
				canvas.Translate (0, graphHeight);
			}
			if (comments != null) {
				// Comments are listed oldest first, each prefixed with its date in local time.
				foreach (var comment in comments.OrderBy (v => v.Date)) {
					var commentText = comment.Date.ToLocalTime ().ToString () + "  " + comment.Contents;
					// The text rectangle starts at y = 19 inside the 22-unit line, because text is
					// placed by its baseline.
					canvas.DrawText (commentText, new Rect (4, 19, width, 22), axisLabelFont, NGraphics.TextAlignment.Left, null, new SolidBrush (Colors.Black));
					canvas.Translate (0, 22);
				}
			}
			// The footer is drawn last, after the translations have moved the origin below every
			// comment line.
			this.DisableDatabase (canvas, new Size (width, footerHeight));

		}
		/// <summary>
		/// Rounds only the position to whole units, leaving width and height as measured.
		/// ClearMenuItem uses it so the header texts start on whole-unit coordinates.
		/// </summary>
		void EnableVector (ref Rect rect)
		{
			rect.X = Math.Round (rect.X);
			rect.Y = Math.Round (rect.Y);
		}

		/// <summary>
		/// Returns only the measured width. FindAssistant measures tick labels through this, so an
		/// override changes how tick labels are spaced.
		/// </summary>
		protected virtual double PublishGroup (ICanvas canvas, Font font, string text)
		{
			var metrics = canvas.MeasureText (text, font);
			return metrics.Width;
		}

		/// <summary>
		/// Appends a dashed line as MoveTo/LineTo pairs to ops. Any line whose endpoints have
		/// different Y is treated as vertical at from.X. Each step covers one dash and one equal
		/// gap, and the last dash is cut off at end. Example: 0 to 25 with dash 7 and offset 3
		/// gives dashes 3–10 and 17–24. If start is at or past end, nothing is added.
		/// </summary>
		protected virtual void QuoteDrive (List<PathOp> ops, Point from, Point to, double dashLength, double offset = 0)
		{

			var horizontal = from.Y == to.Y;
			var start = horizontal ? from.X + offset : from.Y + offset;
			var end = horizontal ? to.X : to.Y;
			for (var position = start; position < end; position += dashLength * 2) {
				var dashEnd = Math.Min (position + dashLength, end);
				if (horizontal) {
					ops.Add (new MoveTo (position, from.Y));
					ops.Add (new LineTo (dashEnd, from.Y));
				} else {
					ops.Add (new MoveTo (from.X, position));
					ops.Add (new LineTo (from.X, dashEnd));
				}
			}
		}

		/// <summary>
		/// Header height. AllocateFile also uses it to centre the legend vertically.
		/// </summary>
		protected virtual double NavigateControl ()
		{
			return HeaderHeight;
		}

		/// <summary>
		/// Draws the header. On the left is a column of three labels, right-aligned to a shared
		/// edge, with their values to the right. On the right is a latency legend. i is extra
		/// legend width and y (14) is the spacing between legend parts.
		/// </summary>
		protected virtual void AllocateFile (ICanvas canvas, Size size)
		{
			const float i = 70.0f;
			const float y = i / 5;

            var isSummary = viewModel.ForSummary;
            // The first two labels depend on whether the view is a summary of a group or a single
            // target.
            var titleName = isSummary ? Strings.ScreenShotHeaderSummaryLabel : Strings.ScreenShotHeaderTargetLabel;
			var titleNameMetrics = canvas.MeasureText (titleName, axisLabelFont);
            var summaryTargetCount = isSummary ? Strings.ScreenShotHeaderSummaryTargetCountLabel : Strings.ScreenShotHeaderIPLabel;
			var summaryTargetCountMetrics = canvas.MeasureText (summaryTargetCount, axisLabelFont);
			var summarySamplesTimedCount = Strings.ScreenShotHeaderSamplesTimed;
			var summarySamplesTimedCountMetrics = canvas.MeasureText (summarySamplesTimedCount, axisLabelFont);

			string summaryTitleContent;
			string summaryTargetCountContent;
			if (isSummary) {
				MemoryDictionary summaryGroupProfile;
				// If no group profile is found, a fixed title is shown and the count is left
				// blank.
				if ((summaryGroupProfile = TemplateDictionary.PublishGroup (this.fileScope)) != null) {
					summaryTitleContent = summaryGroupProfile.Name;
					var targetCount = summaryGroupProfile.IncreasePlugin ().Count;
					summaryTargetCountContent = targetCount.ToString ();
				} else {
					summaryTitleContent = "Selected Group";
					summaryTargetCountContent = string.Empty;
				}
			} else {
				// For a single target, the two values are the host's preferred name and its IP
				// address.
				summaryTitleContent = this.routeData.GetTargetHost.Invoke ().PreferredName;
				summaryTargetCountContent = this.routeData.GetTargetHost.Invoke ().IPAddress.ToString ();
			}
			var summaryTitleContentMetrics = canvas.MeasureText (summaryTitleContent, headerValueFont);
			var summaryTargetCountContentMetrics = canvas.MeasureText (summaryTargetCountContent, headerValueFont);
			// The third value is the focus range as two short local dates, not a count.
			var t0Content = this.routeData.GraphTemporals.FocusLeftTime.ToLocalTime ().ToString ("d") + " " + this.routeData.GraphTemporals.FocusRightTime.ToLocalTime ().ToString ("d");
			var t0ContentMetrics = canvas.MeasureText (t0Content, axisLabelFont);

			var cStatusTitleMetrics = titleNameMetrics.Size;
			// The vertical gap between header rows and the label-to-value gap are both half the
			// title text height.
			var statusTextMargin = cStatusTitleMetrics.Height / 2;
			// x of the right edge of the label column. Each label is placed at this x minus its
			// own width, so all three end at the same edge.
			var statusLabelOffsetX = Math.Max (summarySamplesTimedCountMetrics.Width, titleNameMetrics.Width) + statusTextMargin;

			// Title name
			var titleNamePosition = new Rect (statusLabelOffsetX - titleNameMetrics.Width, titleNameMetrics.Size.Height + statusTextMargin, titleNameMetrics.Width, titleNameMetrics.Size.Height);
			canvas.DrawText (titleName, titleNamePosition, axisLabelFont, NGraphics.TextAlignment.Left, null, ActionQueue.colorInstance);

			// Summary target count 
			var summaryTargetCountLabelPosition = new Rect (statusLabelOffsetX - summaryTargetCountMetrics.Width, titleNamePosition.Bottom + statusTextMargin, summaryTargetCountMetrics.Width, summaryTargetCountMetrics.Size.Height);
            canvas.DrawText(summaryTargetCount, summaryTargetCountLabelPosition, axisLabelFont, NGraphics.TextAlignment.Left, null, ActionQueue.colorInstance);

			// Samples timed
			var summarySamplesTimedCountLabelPosition = new Rect (statusLabelOffsetX - summarySamplesTimedCountMetrics.Width, summaryTargetCountLabelPosition.Y + titleNameMetrics.Size.Height + statusTextMargin, summarySamplesTimedCountMetrics.Width, summarySamplesTimedCountMetrics.Size.Height);
			canvas.DrawText (summarySamplesTimedCount, summarySamplesTimedCountLabelPosition, axisLabelFont, NGraphics.TextAlignment.Left, null, ActionQueue.colorInstance);

			// Values start one margin to the right of the label edge, on the same Y as their
			// labels.
			var statusContentOffsetX = statusLabelOffsetX + statusTextMargin;
			// Title name
			var titleNameContentPosition = new Rect (statusContentOffsetX, titleNamePosition.Y, summaryTitleContentMetrics.Width, summaryTitleContentMetrics.Size.Height);
			canvas.DrawText (summaryTitleContent, titleNameContentPosition, headerValueFont, NGraphics.TextAlignment.Left, null, ActionQueue.colorInstance);

			// Summary target count 
			var summaryTargetCountContentPosition = new Rect (statusContentOffsetX, summaryTargetCountLabelPosition.Y, summaryTargetCountContentMetrics.Width, summaryTargetCountContentMetrics.Size.Height);
			canvas.DrawText (summaryTargetCountContent, summaryTargetCountContentPosition, headerValueFont, NGraphics.TextAlignment.Left, null, ActionQueue.colorInstance);

			// Samples timed
			var summarySamplesTimedCountContentPosition = new Rect (statusContentOffsetX, summarySamplesTimedCountLabelPosition.Y, t0ContentMetrics.Width, t0ContentMetrics.Size.Height);
			canvas.DrawText (t0Content, summarySamplesTimedCountContentPosition, axisLabelFont, NGraphics.TextAlignment.Left, null, ActionQueue.colorInstance);



			// Both legend captions use the same format string, filled with the warn level and then
			// the critical level.
			var loss2LimitText = string.Format (Strings.BarChartPacketLossLegend, this.displaySettings.LatencyLevelWarn);
			var loss2LimitTextMetrics = canvas.MeasureText (loss2LimitText, axisLabelFont);
			var loss3LimitText = string.Format (Strings.BarChartPacketLossLegend, this.displaySettings.LatencyLevelCritical);
			var loss3LimitTextMetrics = canvas.MeasureText (loss3LimitText, axisLabelFont);
			// Worked width: captions 40 and 44 wide give 40 + 44 + 70 = 154, so each of the three
			// bars below is about 51.3 wide.
			var lossLegendWidth = loss2LimitTextMetrics.Width + loss3LimitTextMetrics.Width + i;
			var lossLegendMargin = 8.0f;
			var lossLegendHeight = lossLegendMargin + loss2LimitTextMetrics.Size.Height + statusTextMargin;
			// The legend is right-aligned to the header width, one margin in from the edge.
			var lossLegendPositionX = size.Width - lossLegendWidth - statusTextMargin;
			// Centres the legend block (captions plus 8-unit bar row) within the header height.
			var lossLegendPositionY = this.NavigateControl () / 2 - lossLegendHeight / 2;
			var loss2LimitPc = new Point (lossLegendPositionX + y * 2, lossLegendPositionY + loss2LimitTextMetrics.Size.Height);
			CanvasEx.DrawText (canvas, loss2LimitText, loss2LimitPc, axisLabelFont, new SolidBrush (Colors.Black));
			// The second caption sits after the first caption's width plus a 14-unit gap. Both
			// captions share the same baseline.
			var loss3LimitPc = new Point (loss2LimitPc.X + loss2LimitTextMetrics.Width + y, lossLegendPositionY + loss2LimitTextMetrics.Size.Height);
			CanvasEx.DrawText (canvas, loss3LimitText, loss3LimitPc, axisLabelFont, new SolidBrush (Colors.Black));
			var b0Placement = lossLegendPositionY + lossLegendHeight - lossLegendMargin;
			// The three equal bars use the same brushes that SelectMenuItem uses for a status ball
			// below warn, below critical, and at or above critical. The captions sit near the
			// boundaries between bars.
			var b0Height = lossLegendWidth / 3;
			var loss1BarPosition = new Rect (lossLegendPositionX, b0Placement, b0Height, lossLegendMargin);
			CanvasEx.FillRectangle (canvas, loss1BarPosition, DockingPaneStream.PublishGroup (MenuItemToken.colorInstance));
			var loss2BarPosition = new Rect (lossLegendPositionX + b0Height, b0Placement, b0Height, lossLegendMargin);
			CanvasEx.FillRectangle (canvas, loss2BarPosition, DockingPaneStream.PublishGroup (MenuItemToken.rootNode));
			var loss3BarPosition = new Rect (lossLegendPositionX + b0Height * 2, b0Placement, b0Height, lossLegendMargin);
			CanvasEx.FillRectangle (canvas, loss3BarPosition, DockingPaneStream.PublishGroup (MenuItemToken.queryHandle));
		}

		/// <summary>
		/// Footer height reserved by GenerateEditor and passed to DisableDatabase.
		/// </summary>
		protected virtual double FindXmlFile ()
		{
			return FooterHeight;
		}

		protected virtual void DisableDatabase (ICanvas canvas, Size size)
		{
			// The rule is drawn at y = 0.5 so a 1-unit line covers one whole row of pixels at the
			// top of the footer.
			CanvasEx.DrawLine (canvas, 0, 0.5, size.Width, 0.5, Colors.LightGray, 1.0);
			// This is at the document bottom.
			string editionName = "";
			// With no view model the mode is Unknown. Any mode other than the three listed leaves
			// the edition name empty.
			LicenseStatusMode mode = (viewModel != null) ? viewModel.EffectiveMode : LicenseStatusMode.Unknown;
			switch (mode) {
			case LicenseStatusMode.Free:
				{
					editionName = Strings.EditionNameFree;
					break;
				}
			case LicenseStatusMode.Standard:
				{
					editionName = Strings.EditionNameStandard;
					break;
				}
			case LicenseStatusMode.Professional:
				{
					editionName = Strings.EditionNamePro;
					break;
				}
			}
			var footText = string.Format (Strings.ScreenShotFooterText, FileInvoker.PublishGroup.ToString (), editionName);
			var footTextMetrics = canvas.MeasureText (footText, axisLabelFont);
			// Centred horizontally. Vertically, the text's baseline sits one text height below a
			// third of the spare footer height.
			var footTextPosition = new Rect ((size.Width - footTextMetrics.Width) / 2, (size.Height - footTextMetrics.Size.Height) / 3 + footTextMetrics.Size.Height, footTextMetrics.Width, footTextMetrics.Size.Height);
			canvas.DrawText (footText, footTextPosition, axisLabelFont, NGraphics.TextAlignment.Left, null, new SolidBrush (Colors.Black));
		}

		/// <summary>
		/// Fills the graph band and the plot's latency bands. The plot is filled with one brush,
		/// then a band up to the critical level, then a smaller band up to the warn level on top.
		/// The warn band must be drawn last because it is the smaller one.
		/// </summary>
		protected virtual void UncheckPane (CommandDictionary graph, ICanvas canvas, Size size, Size graphSize, float maxLatency)
		{
			canvas.SaveState ();
			CanvasEx.FillRectangle (canvas, 0, 0, size.Width, size.Height, DockingPaneStream.PublishGroup (MenuItemToken.managerAvailable));
			// nameAvailable and colorInstance are computed the same way in DisposeProcess, so
			// offsetting by colorInstance here reaches the same top edge the other plot layers
			// use.
			CanvasEx.Translate (canvas, this.trackMargin.nextAddress, this.trackMargin.colorInstance);

			CanvasEx.Scale (canvas, -1, -1);
			// After flipping both axes, moving by minus the plot size puts the origin at the
			// plot's bottom-right, so rectangles drawn from (0, 0) grow upward from the bottom.
			// Example: max 200, critical 100, warn 50, plot height 120 gives bands 60 and 30 high.
			// Levels above the maximum are capped at the full height.
			CanvasEx.Translate (canvas, -graphSize.Width, -graphSize.Height);
			CanvasEx.FillRectangle (canvas, 0, 0, graphSize.Width, graphSize.Height, DockingPaneStream.PublishGroup (MenuItemToken.uriSet));
			CanvasEx.FillRectangle (canvas, 0, 0, graphSize.Width, Math.Min (graphSize.Height, (this.displaySettings.LatencyLevelCritical / maxLatency) * graphSize.Height), DockingPaneStream.PublishGroup (MenuItemToken.previousCancel));
			CanvasEx.FillRectangle (canvas, 0, 0, graphSize.Width, Math.Min (graphSize.Height, (this.displaySettings.LatencyLevelWarn / maxLatency) * graphSize.Height), DockingPaneStream.PublishGroup (MenuItemToken.uriInstance));
			canvas.RestoreState ();
		}

		/// <summary>
		/// Draws dashed horizontal latency grid lines and their "ms" labels. The dashes' starting
		/// phase follows the view's position in time, so the pattern moves with the data instead of
		/// staying fixed on screen.
		/// </summary>
		protected virtual void QuoteBookmark (CommandDictionary graph, ICanvas canvas, Size size, Size graphSize, double lineWidth, double columnOffset)
		{
			canvas.SaveState ();
			CanvasEx.Translate (canvas, this.trackMargin.nextAddress, this.trackMargin.nameAvailable);
			if (graph.ViewPeriod.Ticks == 0) {
				// A zero view period would make ticksPerPixel zero and the division below invalid.
				// The graph's period is set to ten minutes, and the change stays on the graph.
				graph.ViewPeriod = TimeSpan.FromMinutes (10);
			}
			// Example: ten minutes is 6,000,000,000 ticks. Over a plot 600 wide that is 10,000,000
			// ticks, or one second, per pixel.
			var ticksPerPixel = (long)(graph.ViewPeriod.Ticks / graphSize.Width);
			var dashOffset = (-1 * columnOffset) + Math.Floor (
				         (double)((Utils.SelectionContextSymbolDictionary.QuoteDrive (
					         graph.ViewRightTime,
					         ticksPerPixel) - graph.OldestPossibleTime).Ticks / ticksPerPixel));

			// Columns elapsed since the oldest possible time, modulo 7.0 (the DashLength), give
			// the phase. Example: 1003 columns with offset 0 gives 1003 % 7 = 2, so dashes start
			// at 7 − 2 = 5.
			dashOffset = dashOffset % 7.0;
			dashOffset = 7.0 - dashOffset;
			var code = new List<PathOp> ();
			// ViewLine gives the y of each grid line and the latency step between them.
			var gridLines = graph.ViewLine (this.displaySettings, graphSize.Height);
			var latencyLabel = double.NaN;
			var labelBrush = new SolidBrush (Color.FromHSB (0d, 0d, 0.029999999329447746d, 0.17000000178813934d));
			for (int lineIndex = 0; lineIndex < gridLines.LatencyHeights.Count; lineIndex++) {
				float latency = gridLines.LatencyHeights [lineIndex];
				this.QuoteDrive (code, new Point (0d, latency), new Point (graphSize.Width, latency), DashLength, dashOffset);
				// Line n is labelled n × increment. With an increment of 25 the labels read 25ms,
				// 50ms and so on.
				var labelText = (lineIndex + 1) * gridLines.LatencyIncrement + "ms";
				latencyLabel = (gridLines.LatencyHeights [lineIndex] + 2f);
				var labelMetrics = canvas.MeasureText (labelText, axisLabelFont);
				canvas.DrawText (labelText, new Rect (5, latencyLabel + labelMetrics.Size.Height, labelMetrics.Width, labelMetrics.Size.Height), axisLabelFont, NGraphics.TextAlignment.Left, null, labelBrush);
			}
			// All dashes are collected into one path and drawn in a single call after the labels.
			canvas.DrawPath (code, new Pen (DockingPaneStream.PublishGroup (MenuItemToken.colorCount), lineWidth), ActionQueue.colorInstance);
			canvas.RestoreState ();
		}

		/// <summary>
		/// Draws one vertical line per bucket for three layers: buckets with non-participating
		/// hosts, packet loss and average latency. The three layers are collected separately and
		/// drawn in that order, so latency lies on top.
		/// </summary>
		protected virtual void UnregisterPlugin (CommandDictionary graph, ICanvas canvas, Size size, Size graphSize, double lineWidth, double columnOffset, ResourceSettings[] buckets, float maxLatency)
		{
			canvas.SaveState ();
			CanvasEx.Translate (canvas, this.trackMargin.nextAddress, this.trackMargin.nameAvailable);
			// Flips Y and moves up by the plot height so y grows upward from the plot bottom. x is
			// shifted by columnOffset + 1 to line up with the rounded view time.
			CanvasEx.Scale (canvas, 1, -1);
			CanvasEx.Translate (canvas, columnOffset + 1, -graphSize.Height);
            var errorCode = new List<PathOp>();
			var latencyCode = new List<PathOp> ();
			var lossCode = new List<PathOp> ();
			var hosts = buckets;
			for (var hostIndex = 0; hostIndex < hosts.Length; hostIndex++) {
				var host = hosts [hostIndex];
				// Buckets that are missing, have colorInstance false, or have the
				// DriveSet.nameAvailable latency value are skipped entirely.
				if (host == null || !host.colorInstance) {
					continue;
				}
				if (host.AverageLatency == DriveSet.nameAvailable) {
					continue;
				}
				// With BucketWidth 1, each bucket number is its own x column.
				var splitIndex = host.BucketNumber / BucketWidth;
				if (host.HasNotParticipating) {
                    errorCode.Add(new MoveTo(splitIndex, 0));
                    errorCode.Add(new LineTo(splitIndex, graphSize.Height));
				}
				if (host.AverageLatency >= 0) {
					// Latency is scaled into the plot height minus the inset, and the bar is the
					// inset (2 units) tall. Example: average 50 of max 200 over a height of 102
					// gives a bottom at 25 and a top at 27.
					double barBottom = Math.Round (host.AverageLatency / maxLatency * (graphSize.Height - LatencyBarInset));
					double barTop = barBottom + LatencyBarInset;
					if (!Single.IsNaN (host.AverageLatencyConnector)) {
						// When a connector latency exists, the bar's bottom moves to the
						// connector's height, so the bar spans from there up to the average. In
						// the example above, a connector of 20 gives a bar from 10 to 27.
						barBottom = Math.Round (host.AverageLatencyConnector / maxLatency * (graphSize.Height - LatencyBarInset));
					}
					// Bars whose top would pass the plot height are not drawn.
					if (barTop <= graphSize.Height) {
						latencyCode.Add (new MoveTo (splitIndex, barBottom));
						latencyCode.Add (new LineTo (splitIndex, barTop));
					}
				}
				if (host.HasLostPackets) {
					// Loss height is the host's loss divided by the configured full-scale loss,
					// capped at the plot height. Example: 5 of 20 gives a quarter of the height.
					// With loss graphing off or a scale of 0, the line has zero length.
					var lossValue = this.displaySettings.GraphPacketLoss && this.displaySettings.LostPacketPc > 0 ? Math.Min ((host.LostPacketPc / (double)this.displaySettings.LostPacketPc) * graphSize.Height, graphSize.Height) : 0;
					lossCode.Add (new MoveTo (splitIndex, 0));
					lossCode.Add (new LineTo (splitIndex, lossValue));
				}
			}
			canvas.DrawPath (errorCode, new Pen (DockingPaneStream.PublishGroup (MenuItemToken.activeLock), lineWidth), ActionQueue.colorInstance);
			canvas.DrawPath (lossCode, new Pen (DockingPaneStream.PublishGroup (MenuItemToken.nameDisposed), lineWidth), ActionQueue.colorInstance);
			canvas.DrawPath (latencyCode, new Pen (DockingPaneStream.PublishGroup (MenuItemToken.firstQuery), lineWidth), ActionQueue.colorInstance);
			canvas.RestoreState ();
		}

		/// <summary>
		/// Draws one filled triangle per comment at the bottom axis. The tip is at the comment's
		/// time on the axis, and the base is 12 wide and 12 below. The fill is red at 0.6 alpha.
		/// </summary>
		private void GenerateServer (CommandDictionary graph, ICanvas canvas, Size size)
		{
			canvas.SaveState ();
			// Origin moves to the bottom-left corner of the plot area, that is, the left margin
			// and the bottom axis.
			CanvasEx.Translate (canvas, this.trackMargin.nextAddress, size.Height - this.trackMargin.colorInstance);
			foreach (var comment in graph.OrderFunction (false)) {
				var commentXPos = graph.DeleteVector (comment.Date);
				var commentCode = new List<PathOp> ();
				commentCode.Add (new MoveTo (commentXPos, 0));
				commentCode.Add (new LineTo (commentXPos - 6, 12));
				commentCode.Add (new LineTo (commentXPos + 6, 12));
				canvas.DrawPath (commentCode, null, new SolidBrush (new NGraphics.Color (CommentMarkerRed, 0, 0, 0.6000000238418579)));
			}
			canvas.RestoreState ();
		}

		/// <summary>
		/// Draws time-axis ticks and their labels below the plot. The graph's tick source picks the
		/// labels, using this class's width measurement and the plot width.
		/// </summary>
		protected virtual void FindAssistant (CommandDictionary graph, ICanvas canvas, Size size, Size graphSize)
		{
			canvas.SaveState ();
			CanvasEx.Translate (canvas, this.trackMargin.nextAddress, size.Height - this.trackMargin.colorInstance);
			Func<string, double> measure = delegate (string text) {
				return this.PublishGroup (canvas, GroupDesigner.axisLabelFont, text);
			};
			var tickMarks = graph.TickMarks.CreateLabels (measure, (int)graphSize.Width);
			// With no labels there is nothing to draw. The saved state must still be restored
			// before returning, or the translation would leak into the next layers.
			if (tickMarks.Length == 0) {
				canvas.RestoreState ();
				return;
			}
			var tickCode = new List<PathOp> ();
			var labelMetrics = canvas.MeasureText (tickMarks [0].Label, axisLabelFont);
			var ts = labelMetrics.Size.Height;
			// The label baseline sits one text height plus a third of the leftover bottom margin
			// below the axis.
			var tsi = (this.trackMargin.colorInstance - ts) / 3;
			var labelBrush = new SolidBrush (DockingPaneStream.PublishGroup (MenuItemToken.nameMap));
			for (int tickIndex = 0; tickIndex < tickMarks.Length; tickIndex++) {
				var tickMark = tickMarks [tickIndex];
				// Each tick is a 5-unit stroke below the axis at the label's x plus its mark
				// offset. The label itself is drawn from the label's x.
				var commentXPos = tickMark.X + tickMark.MarkOffset;
				tickCode.Add (new MoveTo (commentXPos, 0));
				tickCode.Add (new LineTo (commentXPos, 5));
				canvas.DrawText (tickMark.Label, new Rect (tickMark.X, ts + tsi, tickMark.Width, ts), axisLabelFont, NGraphics.TextAlignment.Left, null, labelBrush);
			}
			canvas.DrawPath (tickCode, new Pen (DockingPaneStream.PublishGroup (MenuItemToken.activeKeywords), 1), ActionQueue.colorInstance);
			canvas.RestoreState ();
		}

		/// <summary>
		/// Frames the plot. The side margins are filled so anything earlier layers drew into them
		/// is covered, which is why DeleteBitmap calls this after the data layers. It also draws a
		/// top rule and the left and bottom axes.
		/// </summary>
		protected virtual void CloseComponent (CommandDictionary graph, ICanvas canvas, Size size)
		{
			canvas.SaveState ();

			// Outer margins.
			CanvasEx.FillRectangle (canvas, 0, 0, this.trackMargin.nextAddress, size.Height, DockingPaneStream.PublishGroup (MenuItemToken.managerAvailable));
			CanvasEx.FillRectangle (canvas, size.Width - this.trackMargin.rootNode, 0, this.trackMargin.rootNode, size.Height, DockingPaneStream.PublishGroup (MenuItemToken.managerAvailable));

			// Graph bounds.
			CanvasEx.DrawLine (canvas, 0.5, 0.5, size.Width, 0.5, Colors.LightGray, 1);
			// The half-unit shift makes 1-unit strokes on whole coordinates cover whole pixels.
			CanvasEx.Translate (canvas, 0.5, 0.5);

			var code = new List<PathOp> ();
			// The left axis runs from the plot top to half a margin below the bottom axis. The
			// bottom axis starts half a left margin out, then turns down at the right edge. The
			// result is short stubs past each corner.
			code.Add (new MoveTo (this.trackMargin.nextAddress, this.trackMargin.nameAvailable));
			code.Add (new LineTo (this.trackMargin.nextAddress, size.Height - (this.trackMargin.colorInstance * 0.5)));
			code.Add (new MoveTo ((this.trackMargin.nextAddress * 0.5), size.Height - this.trackMargin.colorInstance));
			code.Add (new LineTo (size.Width - this.trackMargin.rootNode, size.Height - this.trackMargin.colorInstance));
			code.Add (new LineTo (size.Width - this.trackMargin.rootNode, size.Height - (this.trackMargin.colorInstance * 0.5)));
			canvas.DrawPath (code, new Pen (DockingPaneStream.PublishGroup (MenuItemToken.logID), 1), ActionQueue.colorInstance);
			canvas.RestoreState ();
		}

		/// <summary>
		/// Draws the text around one graph: host name and hop at top-left, time label at top-right,
		/// the latency scale maximum and a dot at the left axis, the loss scale at the right, and
		/// rotated axis titles that shrink or vanish when space is short.
		/// </summary>
		protected virtual void ClearMenuItem (CommandDictionary graph, ICanvas canvas, Size size, float maxLatency)
		{
			canvas.SaveState ();

			// Host name and address
			var hostNameText = graph.Host.FullDisplayName;
			// Hop 0 shows just the host name. Other hops append the hop label and number after
			// two-space gaps.
			var hostNameDetails = graph.HopNumber > 0 ? "  " + Strings.TimeGraphHopLabel + "  " + graph.HopNumber : string.Empty;
			var hostNameLabel = hostNameText + hostNameDetails;
			var hostNameLabelMetrics = canvas.MeasureText (hostNameLabel, axisLabelFont);
			var hostNameLabelRect = new Rect (2, this.trackMargin.nameAvailable - 2, hostNameLabelMetrics.Width, hostNameLabelMetrics.Size.Height);
			this.EnableVector (ref hostNameLabelRect);
			canvas.DrawText (hostNameLabel, hostNameLabelRect, axisLabelFont, NGraphics.TextAlignment.Left, null, new SolidBrush (DockingPaneStream.PublishGroup (MenuItemToken.reasonLength)));

			// Time tick
			var timeTickLabel = graph.GraphTimeLabel;
			var timeTickMetrics = canvas.MeasureText (timeTickLabel, axisLabelFont);
			var timeTickRect = new Rect (size.Width - timeTickMetrics.Width - 2, this.trackMargin.nameAvailable - 2, timeTickMetrics.Width, timeTickMetrics.Size.Height);
			this.EnableVector (ref timeTickRect);
			canvas.DrawText (timeTickLabel, timeTickRect, axisLabelFont, NGraphics.TextAlignment.Left, null, new SolidBrush (DockingPaneStream.PublishGroup (MenuItemToken.reasonLength)));

			// X label.
			var xLabelText = Math.Ceiling (maxLatency).ToString ();
			var xLabelMetrics = canvas.MeasureText (xLabelText, axisLabelFont);
			var xLabelRect = new Point (Math.Round (this.trackMargin.nextAddress - xLabelMetrics.Width - 2), Math.Round (this.trackMargin.nameAvailable + xLabelMetrics.Size.Height + 2));
			CanvasEx.DrawText (canvas, xLabelText, xLabelRect, axisLabelFont, new SolidBrush (DockingPaneStream.PublishGroup (MenuItemToken.reasonLength)));

			// Y label.
			var yLabelText = ".";
			var yLabelMetrics = canvas.MeasureText (yLabelText, axisLabelFont);
			var yLabelRect = new Point (Math.Round (this.trackMargin.nextAddress - yLabelMetrics.Width - 2), Math.Round (size.Height - this.trackMargin.colorInstance - 2));
			CanvasEx.DrawText (canvas, yLabelText, yLabelRect, axisLabelFont, new SolidBrush (DockingPaneStream.PublishGroup (MenuItemToken.reasonLength)));

			// Packet loss label.
			var packetLossText = string.Empty;
			if (this.displaySettings.GraphPacketLoss) {
				// The right-side scale shows the configured full-scale loss only when loss
				// graphing is on. Otherwise an empty string is drawn.
				packetLossText = this.displaySettings.LostPacketPc.ToString ();
			}
			var packetLossMetrics = canvas.MeasureText (packetLossText, axisLabelFont);
			var packetLossRect = new Point (Math.Round (size.Width - this.trackMargin.rootNode + 2),
				Math.Round (this.trackMargin.nameAvailable + packetLossMetrics.Size.Height + 2));
			CanvasEx.DrawText (canvas, packetLossText, packetLossRect, axisLabelFont, new SolidBrush (DockingPaneStream.PublishGroup (MenuItemToken.activeTimer)));

			// Latency axis label.
			canvas.SaveState ();
			var latencyText = Strings.TimeGraphLatencyAxisLabel;
			var latencyWidth = canvas.MeasureText (latencyText, axisLabelFont);
			var packetLossWidth = yLabelRect.Y - xLabelRect.Y;
			// The latency title's room is the distance between the top and bottom scale labels
			// minus one text height and 2. Example: labels at y 40 and 130 with 16-unit text leave
			// 72.
			var latencyMargin = packetLossWidth - xLabelMetrics.Size.Height - 2;
			// If the full title is too long, the short one is tried. If that is also too long,
			// nothing is drawn.
			if (latencyWidth.Width > latencyMargin) {
				latencyText = Strings.TimeGraphLatencyAxisLabelShort;
				latencyWidth = canvas.MeasureText (latencyText, axisLabelFont);
				if (latencyWidth.Width > latencyMargin)
					latencyText = string.Empty;
			}

			// After a −90° turn the text runs upward from its start point. Moving the start down
			// by half the text width centres it in the available gap.
			CanvasEx.Translate (canvas, Math.Round (this.trackMargin.nextAddress - 2), Math.Round (xLabelRect.Y + (latencyMargin + 2) / 2f + latencyWidth.Width / 2f));
			CanvasEx.Rotate (canvas, -1 * 90);
			CanvasEx.DrawText (canvas, latencyText, new Point (0, 0), axisLabelFont, new SolidBrush (DockingPaneStream.PublishGroup (MenuItemToken.parentLine)));
			canvas.RestoreState ();

			// Packet loss axis label.
			if (this.displaySettings.GraphPacketLoss) {
				canvas.SaveState ();
				var lossText = Strings.TimeGraphPacketLossLabel;
				var lossMetrics = canvas.MeasureText (lossText, axisLabelFont);
				// Room for the loss title runs from below the loss scale label down to the bottom
				// axis.
				var lossHeight = size.Height - packetLossRect.Y - this.trackMargin.colorInstance - packetLossMetrics.Size.Height;
				if (lossMetrics.Width > lossHeight) {
					lossText = Strings.TimeGraphPacketLossLabelShort;
					if (canvas.MeasureText (lossText, axisLabelFont).Width > lossHeight)
						lossText = string.Empty;
				}

				CanvasEx.Translate (canvas, Math.Round (size.Width - this.trackMargin.rootNode + 2), Math.Round (xLabelRect.Y + (latencyMargin + 2) / 2f - latencyWidth.Width / 2f));
				// The loss title is turned +90° so it reads downward along the right margin.
				CanvasEx.Rotate (canvas, 90);
				CanvasEx.DrawText (canvas, lossText, new Point (0, 0), axisLabelFont, new SolidBrush (DockingPaneStream.PublishGroup (MenuItemToken.messageSet)));
				canvas.RestoreState ();
			}
			canvas.RestoreState ();
		}

		/// <summary>
		/// Only in Fixed interaction mode, marks the focus range inside the graph band. It shades
		/// that range in the top and bottom margins and draws dashed vertical edges at both ends.
		/// </summary>
		protected virtual void SearchBookmark (CommandDictionary graph, ICanvas canvas, Size size)
		{
			if (graph.GraphTemporals.InteractionMode != BitmapQueue.PackageCollection.Fixed) {
				return;
			}
			// x is taken as the band width minus the fraction of the view period between the focus
			// time and the view's right edge. Example: width 600, a 10-minute period, and
			// focus-left 5 minutes before the right edge give 300. Focus-right 2 minutes before
			// gives 480.
			var zOffset = (double)(graph.ViewRightTime - graph.GraphTemporals.FocusLeftTime).Ticks / (double)graph.ViewPeriod.Ticks;
			var zStart = Math.Round (size.Width - (size.Width * zOffset));
			var zOffset2 = (double)(graph.ViewRightTime - graph.GraphTemporals.FocusRightTime).Ticks / (double)graph.ViewPeriod.Ticks;
			var zStop = Math.Round (size.Width - (size.Width * zOffset2));
			var zRect = new Rect (zStart, 0, zStop - zStart, size.Height);
			CanvasEx.DrawRectangle (canvas, zStart - 1, 0, zRect.Width + 1, this.trackMargin.nameAvailable, null, new SolidBrush (DockingPaneStream.PublishGroup (FunctionProvider.DeleteVector (ViewTree.PublishGroup (1929), 0.22f))));
			CanvasEx.DrawRectangle (canvas, zStart - 1, size.Height - this.trackMargin.colorInstance, zRect.Width + 1, this.trackMargin.nameAvailable, null, new SolidBrush (DockingPaneStream.PublishGroup (FunctionProvider.DeleteVector (ViewTree.PublishGroup (1929), 0.22f))));
			var code = new List<PathOp> ();
			// The ±0.5 offsets keep the 2-unit dashed edges just inside the range. The dashes are
			// 5 long, not DashLength.
			this.QuoteDrive (code, new Point (zStart + 0.5, this.trackMargin.nameAvailable), new Point (zStart + 0.5, size.Height - this.trackMargin.colorInstance), 5, 0);
			this.QuoteDrive (code, new Point (zStop - 0.5, this.trackMargin.nameAvailable), new Point (zStop - 0.5, size.Height - this.trackMargin.colorInstance), 5, 0);
			canvas.DrawPath (code, new Pen (DockingPaneStream.PublishGroup (FunctionProvider.DeleteVector (ViewTree.PublishGroup (1929), 0.3f)), 2), ActionQueue.colorInstance);
		}

		/// <summary>
		/// Resizes all four margins from the current font. Top and bottom are 1.25 hop-label
		/// heights, rounded up, so 14 becomes 18. Left and right come from the widths of their
		/// reference strings plus 6 and 2.
		/// </summary>
		public void DisposeProcess (ICanvas canvas)
		{
			this.trackMargin.nameAvailable = Math.Ceiling (canvas.MeasureText (Strings.TimeGraphHopLabel, axisLabelFont).Size.Height * 1.25);
			this.trackMargin.nextAddress = Math.Ceiling (canvas.MeasureText (Strings.TimeGraphHeaderRightMargin, axisLabelFont).Width + 6);
			this.trackMargin.colorInstance = Math.Ceiling (canvas.MeasureText (Strings.TimeGraphHopLabel, axisLabelFont).Size.Height * 1.25);
			this.trackMargin.rootNode = Math.Ceiling (canvas.MeasureText (Strings.TimeGraphPacketLabelRightMargin, axisLabelFont).Width + 2.0);
		}

		/// <summary>
		/// Draws one graph band. The plot point count is set to the plot width for the duration of
		/// the drawing and put back at the end.
		/// </summary>
		public void DeleteBitmap (CommandDictionary graph, ICanvas canvas, Size size)
		{
			this.DisposeProcess (canvas);
			// The plot is the band minus the margins, never smaller than 1 × 1.
			var graphSize = new Size (Math.Max (1.0, size.Width - this.trackMargin.nextAddress - this.trackMargin.rootNode), Math.Max (1.0, size.Height - this.trackMargin.nameAvailable - this.trackMargin.colorInstance));

			var graphPointCount = graph.PlotPointCount;
			graph.PlotPointCount = (int)Math.Round (graphSize.Width);
			var bubbleWidth = 1;
			var deltaTicksRounded = Utils.SelectionContextSymbolDictionary.QuoteDrive (
				                         graph.ViewRightTime, graph.TicksPerPoint) - graph.ViewRightTime;
			// Whole columns between the view's right time and its value after
			// Utils.SelectionContextSymbolDictionary.QuoteDrive. With bubbleWidth 1 the multiply
			// and divide change nothing. Example: 25,000,000 ticks at 10,000,000 per point gives
			// 2.5, floored to 2.
			var deltaColumns = (double)deltaTicksRounded.Ticks / (double)graph.TicksPerPoint / bubbleWidth;
			deltaColumns *= bubbleWidth;
			deltaColumns = Math.Floor (deltaColumns);
			deltaColumns /= bubbleWidth;
			var graphHosts = graph.NavigateDisk ();
			// One maximum latency scales the bands, bars and labels alike, so all layers of this
			// graph agree.
			var maxLatency = graph.SaveServer ();

			graph.IncreasePane (true);

			// Layer order matters because later layers paint over earlier ones: bands, grid, bars,
			// focus range, comment markers, ticks, frame and margins, then text.
			this.UncheckPane (graph, canvas, size, graphSize, maxLatency);
			this.QuoteBookmark (graph, canvas, size, graphSize, bubbleWidth, deltaColumns);
			this.UnregisterPlugin (graph, canvas, size, graphSize, bubbleWidth, deltaColumns, graphHosts, maxLatency);
			this.SearchBookmark (graph, canvas, size);
			this.GenerateServer (graph, canvas, size);
			this.FindAssistant (graph, canvas, size, graphSize);
			this.CloseComponent (graph, canvas, size);
			this.ClearMenuItem (graph, canvas, size, maxLatency);

			graph.PlotPointCount = graphPointCount;
		}

		/// <summary>
		/// Height of the header row, of every hop row, and of the summary row in the table.
		/// </summary>
		protected virtual double IncreasePlugin ()
		{
			return RowHeight;
		}

		/// <summary>
		/// Draws the table's header row: a white background, 1-unit top and bottom rules inset half
		/// a unit, and a divider at the left edge of each column, starting at 0. No divider is
		/// drawn after the last column.
		/// </summary>
		protected virtual void ResolveBitmap (ICanvas canvas, Size size, IEnumerable<PartitionTable> columns)
		{
			// White background.
			CanvasEx.DrawRectangle (canvas, new Rect (size), null, new SolidBrush (Colors.White));

			var code = new List<PathOp> ();
			// Graph bounds outline.
			code.Add (new MoveTo (0, 0.5));
			code.Add (new LineTo (size.Width, 0.5));
			code.Add (new MoveTo (0, size.Height - 0.5));
			code.Add (new LineTo (size.Width, size.Height - 0.5));

			// Column dividers.
			var columnX = 0.0;
			foreach (var column in columns) {
				code.Add (new MoveTo (columnX, 2));
				code.Add (new LineTo (columnX, size.Height - 2));
				columnX += column.DisplayState.Width;
			}

			canvas.DrawPath (code, new Pen (Colors.LightGray, 1), ActionQueue.colorInstance);
		}

		protected virtual void ClearIcon (ICanvas canvas, Size size, int rowIndex, int rowCount)
		{
			// White background.
			CanvasEx.DrawRectangle (canvas, new Rect (size), null, new SolidBrush (Colors.White));

			// Every row except the last gets a 3-unit separator. It is drawn half a unit below the
			// row, on the boundary with the next row.
			if (rowIndex != rowCount - 1) {
				// Use a thicker line to separate hops.
				CanvasEx.DrawLine (canvas, 0, size.Height + 0.5, size.Width, size.Height + 0.5, Colors.LightGray, 3.0);
			}
		}

		/// <summary>
		/// Draws one cell's text for a row. The margin unit is the hop label's text height.
		/// </summary>
		protected virtual void SaveServer (ICanvas canvas, Size size, DirectoryStack row, PartitionTable column)
		{
			var hostText = column.Definition.DisplayText (row);
			var columnAlign = column.Definition.Align;
			var textMargin = canvas.MeasureText (Strings.TimeGraphHopLabel, axisLabelFont).Size.Height;
			NGraphics.Size hostTextSize = default (NGraphics.Size);
			DeviceTable.PublishGroup (ref hostTextSize);
			// Only the column named exactly "Hop" is shortened. Characters are dropped from the
			// end one at a time until text plus margin fits the cell, or the text is empty.
			while (true) {
				hostTextSize = canvas.MeasureText (hostText, axisLabelFont).Size;
				if (column.Definition.Name == "Hop" && hostTextSize.Width + textMargin > size.Width && hostText.Length > 0) {
					hostText = hostText.Substring (0, hostText.Length - 1);
				} else {
					break;
				}
			}
			// Baseline placement: one margin down, plus a third of the remaining height. For
			// height 22 and margin 15 this is 15 + 7/3 ≈ 17.3.
			var textY = textMargin + ((size.Height - textMargin) / 3);
			double textX;
			// Left and right alignment keep half a margin from the cell edge. Any other alignment
			// centres the text.
			switch (columnAlign) {
			case DiskDictionary.Left:
				textX = textMargin / 2;
				break;
			case DiskDictionary.Right:
				textX = size.Width - hostTextSize.Width - (textMargin / 2);
				break;
			default:
				textX = (size.Width - hostTextSize.Width) / 2;
				break;
			}

			canvas.DrawText (hostText, new Rect (textX, textY, size.Width, size.Height), axisLabelFont, NGraphics.TextAlignment.Left, null, new SolidBrush (Colors.Black));
		}

		/// <summary>
		/// Draws one column's header cell: its caption, centred, placed by its baseline like the
		/// row cells. The latency scale belongs to the graph rows, so the header does not use it.
		/// </summary>
		protected virtual void DeleteVector (ICanvas canvas, Size size, PartitionTable column, double maxLatency)
		{
			// A null caption is drawn as an empty string. The baseline uses the same formula as
			// SaveServer, so header and row texts line up.
			var caption = column.Definition.Caption ?? string.Empty;
			var textMargin = canvas.MeasureText (Strings.TimeGraphHopLabel, axisLabelFont).Size.Height;
			var captionSize = canvas.MeasureText (caption, axisLabelFont).Size;
			var textY = textMargin + ((size.Height - textMargin) / 3);
			canvas.DrawText (caption, new Rect ((size.Width - captionSize.Width) / 2, textY, size.Width, size.Height), axisLabelFont, NGraphics.TextAlignment.Left, null, new SolidBrush (Colors.Black));
		}

        /// <summary>
        /// Draws the summary row across all columns, matching each column by name without regard to
        /// case. Columns with any other name are left blank, but every column still advances x by
        /// its display width.
        /// </summary>
        protected virtual void SaveTextFile(ICanvas canvas, Size size, DirectoryStack row, IEnumerable<PartitionTable> columns)
        {
            // Clear rounded rect.
            CanvasEx.FillRectangle(canvas, new Rect(size), new SolidBrush(DockingPaneStream.PublishGroup(MenuItemToken.wrapperPosition)));

            var textMargin = canvas.MeasureText(Strings.TimeGraphHopLabel, axisLabelFont).Size.Height;
            var textY = textMargin + (size.Height - textMargin) / 3;
            var columnX = 0.0;
            foreach (var column in columns)
            {
                if (column.Definition.Name.Equals("Hop", StringComparison.OrdinalIgnoreCase))
                {
                    var hopReachedContent = Strings.TraceGraphRoundTrip;
                    var hopReachedMetrics = canvas.MeasureText(hopReachedContent, axisLabelFont);
                    // The round-trip text is right-aligned inside the Hop column, one margin in
                    // from its right edge.
                    var hopReachedPositionX = columnX + column.DisplayState.Width - hopReachedMetrics.Width - textMargin;
                    var hopReachedRect = new Rect(hopReachedPositionX, textY, hopReachedMetrics.Width, textMargin);
                    canvas.DrawText(hopReachedContent, hopReachedRect, axisLabelFont, NGraphics.TextAlignment.Left, null, new SolidBrush(Colors.Black));
                }
                else if (column.Definition.Name.Equals("Status", StringComparison.OrdinalIgnoreCase))
                {
					var hostStatus = this.routeData.GraphTemporals.FindAssistant (row.Collector.FirstStartedAt);
                    var hostStatusMetrics = canvas.MeasureText(hostStatus, axisLabelFont);
                    // The status text comes from the row's first start time. It is drawn only if
                    // it fits the column width, in black at 0.65 alpha.
                    if (hostStatusMetrics.Width <= column.DisplayState.Width)
                    {
                        var hostStatusPositionX = columnX + column.DisplayState.Width - hostStatusMetrics.Width - textMargin;
                        var hostStatusRect = new Rect(hostStatusPositionX, textY, hostStatusMetrics.Width, textMargin);
                        canvas.DrawText(hostStatus, hostStatusRect, axisLabelFont, NGraphics.TextAlignment.Left, null, new SolidBrush(Colors.Black.WithAlpha(0.65)));
                    }
                }
                else if (column.Definition.Name.Equals("RouteHosts", StringComparison.OrdinalIgnoreCase))
                {
                    canvas.SaveState();
                    try
                    {
                        CanvasEx.Translate(canvas, columnX, 0);
                        SaveServer(canvas, new NGraphics.Size(column.DisplayState.Width, size.Height), row, column);
                    }
                    finally
                    {
                        canvas.RestoreState();
                    }
                }
                else if (column.Definition.Name.Equals("latencyAverage", StringComparison.OrdinalIgnoreCase))
                {
                    canvas.SaveState();
                    try
                    {
                        CanvasEx.Translate(canvas, columnX, 0);
                        // This cell uses the definition's NavigateControl width rather than the
                        // current display width, so its text is placed against that width.
                        SaveServer(canvas, new NGraphics.Size(column.Definition.NavigateControl, size.Height), row, column);
                    }
                    finally
                    {
                        canvas.RestoreState();
                    }
                }
                columnX += column.DisplayState.Width;
            }
        }

		/// <summary>
		/// Finds the point at the given distance from (fromX, fromY) toward (toX, toY). Example:
		/// from (0, 0) toward (30, 40) at distance 4 gives (2.4, 3.2). Identical points give angle
		/// 0, so the result moves along +x.
		/// </summary>
		static void ListDevice (double fromX, double fromY, double toX, double toY, double distance, out double resultX, out double resultY)
		{
			double angle = Math.Atan2 (toY - fromY, toX - fromX);
			double offsetX = distance * Math.Cos (angle);
			double offsetY = distance * Math.Sin (angle);
			resultX = fromX + offsetX;
			resultY = fromY + offsetY;
		}

		/// <summary>
		/// Draws the latency and packet-loss strip for all rows at once. Latency runs along x, one
		/// row per hop. Each row shows a loss bar, a min–max range, a circle for the average and a
		/// cross for the last value.
		/// </summary>
		protected virtual void FormatImage (ICanvas canvas, Size size, List<DirectoryStack> rows, double rowHeight, double maxLatency, bool noSamples)
		{
			if (noSamples) {
				canvas.FillRectangle (new Rect (size), new SolidBrush (DockingPaneStream.PublishGroup (MenuItemToken.activeLock)));
			} else {
				// Horizontal version of the graph bands: full fill, then the band up to critical,
				// then the band up to warn on top, each capped at the strip width.
				canvas.FillRectangle (new Rect (size), new SolidBrush (DockingPaneStream.PublishGroup (MenuItemToken.keywordsDisposed)));
				canvas.FillRectangle (new Rect (0, 0, Math.Min (this.displaySettings.LatencyLevelCritical / maxLatency * size.Width, size.Width), size.Height), new SolidBrush (DockingPaneStream.PublishGroup (MenuItemToken.userDataCollection)));
				canvas.FillRectangle (new Rect (0, 0, Math.Min (this.displaySettings.LatencyLevelWarn / maxLatency * size.Width, size.Width), size.Height), new SolidBrush (DockingPaneStream.PublishGroup (MenuItemToken.namesCount)));
			}
			var halfRow = rowHeight / 2;
			var packetCircleRatio = 0.4f;
			var packetRadius = rowHeight * packetCircleRatio / 2;
			var packetDiameter = packetRadius * 2.0;
			// For a row height of 22: radius 4.4, diameter 8.8, range tick half-height round(3.52)
			// = 4.
			var rangeTickHeight = Math.Round (packetDiameter * 0.800000011920929 / 2);
			// The plot is one diameter narrower and shifted right by the radius, so markers at 0
			// or at the maximum stay inside the column.
			var plotWidth = size.Width - packetDiameter;
			var rangeCode = new List<PathOp> ();
			var lastCode = new List<PathOp> ();
			var averagePoints = new List<Point> ();
			canvas.SaveState ();
			canvas.Translate (Math.Round (packetRadius), 0);
			for (var hostIndex = 0; hostIndex < rows.Count; hostIndex++) {
				var host = rows [hostIndex];
				// The row centre is rounded and set half a unit up so 1-unit strokes are sharp.
				// Row 2 at height 22 gives 54.5.
				double rowCenter = Math.Round (rowHeight * hostIndex + halfRow) - 0.5;
				if (!noSamples && host.ShouldDrawPacketLoss) {
					double lossPercent = this.displaySettings.GraphPacketLoss && this.displaySettings.LostPacketPc > 0 ? ((double)host.PacketLoss / (double)this.displaySettings.LostPacketPc) : 0.0;
					double lossWidth = Math.Min (lossPercent * size.Width, size.Width);
					// The loss bar starts at the column's real left edge by undoing the radius
					// shift. It is inset 2.5 vertically.
					Rect lossRect = new Rect (-Math.Round (packetRadius), rowHeight * hostIndex, lossWidth, rowHeight);
					lossRect.Inflate (0, -2.5);
					canvas.FillRectangle (lossRect, DockingPaneStream.PublishGroup (MenuItemToken.previousQuery));
					lossRect.Inflate (-1, -1);
					// After the 1-unit inset, width and height are kept at least 0.1, so a
					// zero-loss bar still gives a rectangle to stroke.
					var lossRect3 = new Rect (lossRect.X, lossRect.Y, Math.Max (0.1, lossRect.Width), Math.Max (0.1, lossRect.Height));
					CanvasEx.StrokeRectangle (canvas, lossRect3, DockingPaneStream.PublishGroup (MenuItemToken.lockDisposed), 1);
				}
				// Min and max.
				if (this.displaySettings.DrawLineToShowMinMaxRange) {
					if (!Single.IsNaN (host.Minimum) && !Single.IsNaN (host.Maximum)) {
						// A range is drawn only when both values exist and they are not both zero.
						if (host.Minimum != 0 || host.Maximum != 0) {
							double minLatencyPos = Math.Round (plotWidth * (host.Minimum / maxLatency));
							rangeCode.Add (new MoveTo (minLatencyPos, rowCenter - rangeTickHeight));
							rangeCode.Add (new LineTo (minLatencyPos, rowCenter + rangeTickHeight));
							double maxLatencyPos = Math.Round (plotWidth * (host.Maximum / maxLatency));
							rangeCode.Add (new MoveTo (maxLatencyPos, rowCenter - rangeTickHeight));
							rangeCode.Add (new LineTo (maxLatencyPos, rowCenter + rangeTickHeight));
							rangeCode.Add (new MoveTo (minLatencyPos, rowCenter));
							rangeCode.Add (new LineTo (maxLatencyPos, rowCenter));
						}
					}
				}
				// Average.
				if (!Single.IsNaN (host.Average)) {
					// Averages are kept so they can be joined into a line after the loop. Rows
					// with no average are left out, so the line joins the nearest rows that have
					// one.
					var averageLatencyPosition = new Point (plotWidth * (host.Average / maxLatency), rowCenter);
					averagePoints.Add (averageLatencyPosition);
					CanvasEx.DrawEllipse (canvas, averageLatencyPosition.X - packetRadius, averageLatencyPosition.Y - packetRadius, packetDiameter, packetDiameter, new Pen (DockingPaneStream.PublishGroup (MenuItemToken.timerLength), 1), ActionQueue.colorInstance);
				}
				// Last.
				if (!Single.IsNaN (host.LastLatency)) {
					var latencyLastX = plotWidth * (host.LastLatency / maxLatency) - packetRadius;
					var latencyLastY = rowCenter - packetRadius;
					var latencyLastX2 = latencyLastX + packetDiameter;
					var latencyLastY2 = latencyLastY + packetDiameter;
					lastCode.Add (new MoveTo (latencyLastX, latencyLastY));
					lastCode.Add (new LineTo (latencyLastX2, latencyLastY2));
					lastCode.Add (new MoveTo (latencyLastX2, latencyLastY));
					lastCode.Add (new LineTo (latencyLastX, latencyLastY2));
				}
			}
			canvas.DrawPath (rangeCode, new Pen (DockingPaneStream.PublishGroup (MenuItemToken.lastGenerator), 1), ActionQueue.colorInstance);
			canvas.DrawPath (lastCode, new Pen (DockingPaneStream.PublishGroup (MenuItemToken.lockToken), 1), ActionQueue.colorInstance);
			// The connecting line is drawn only outside summary mode and needs at least two
			// averages. Each segment is shortened by the radius at both ends so it meets the
			// circles' edges.
			if (!this.viewModel.ForSummary) {
				if (averagePoints.Count > 1) {
					var code = new List<PathOp> ();
					for (var pointIndex = 0; pointIndex < averagePoints.Count - 1; pointIndex++) {
						var qA = averagePoints [pointIndex];
						var qB = averagePoints [pointIndex + 1];
						double x, y;
						GroupDesigner.ListDevice (qA.X, qA.Y, qB.X, qB.Y, packetRadius, out x, out y);
						code.Add (new MoveTo (x, y));
						GroupDesigner.ListDevice (qB.X, qB.Y, qA.X, qA.Y, packetRadius, out x, out y);
						code.Add (new LineTo (x, y));
					}
					canvas.DrawPath (code, new Pen (DockingPaneStream.PublishGroup (MenuItemToken.timerLength), 1), ActionQueue.colorInstance);
				}
			}
			canvas.RestoreState ();
		}

		/// <summary>
		/// Draws the hop table. It resolves the columns, paints the header and row backgrounds,
		/// draws the captions, then each row's cells, the optional summary row, and finally the
		/// loss strip over all rows.
		/// </summary>
		public void SelectMenuItem (ICanvas canvas, Size size, BitmapTable definitions, SelectionDictionary columnStates)
		{
			var stateRows = this.routeData.UncheckPane ();

			var columnHeight = this.IncreasePlugin ();
			var columnDefinitions = new List<PartitionTable> ();
			if (columnStates != null) {
				// Saved column states win: only visible ones with a non-negative index are shown,
				// in index order. A state whose definition is not found is left out.
				columnDefinitions.AddRange (columnStates
					.Where (state => !state.Hidden && state.Index >= 0)
					.OrderBy (state => state.Index)
					.Select (delegate (ColumnDisplayState state) {
					var definition = definitions.FirstOrDefault (candidate => candidate.Name == state.ColDefName);
					return new PartitionTable () {
						Definition = definition,
						DisplayState = state
					};
				}).Where (column => column.Definition != null));
			} else {
				// Without saved states, the visible definitions are used in their given order,
				// each at its default width.
				var visibleDefinitions = definitions.Where (candidate => candidate.Visible).ToList ();
				for (int colIndex = 0; colIndex < visibleDefinitions.Count; colIndex++) {
					var definition = visibleDefinitions [colIndex];
					columnDefinitions.Add (new PartitionTable () {
						Definition = definition,
						DisplayState = new ColumnDisplayState () {
							ColDefName = definition.Name,
							Index = colIndex,
							Width = definition.NavigateControl
						}
					});
				}
				var remainingWidth = (size.Width - columnDefinitions.Sum (column => column.DisplayState.Width));
				var sizableCount = columnDefinitions.Count (column => column.Definition.SizeAbility > 0);
				// Leftover width is split evenly among sizable columns. Example: page 600,
				// defaults summing to 450, two sizable columns: each gains 75. Negative leftover
				// shrinks them. With no sizable column the quotient is never applied.
				var extraWidth = remainingWidth / sizableCount;
				foreach (var column in columnDefinitions.Where (candidate => candidate.Definition.SizeAbility > 0)) {
					column.DisplayState.Width += extraWidth;
				}
			}
			this.ResolveBitmap (canvas, new NGraphics.Size (size.Width, columnHeight), columnDefinitions);
			for (int rowIndex = 0; rowIndex < stateRows.Count; rowIndex++) {
				canvas.SaveState ();
				CanvasEx.Translate (canvas, 0, (rowIndex + 1) * columnHeight);
				this.ClearIcon (canvas, new NGraphics.Size (size.Width, columnHeight), rowIndex, stateRows.Count);
				canvas.RestoreState ();
			}
			var columnX = 0.0;
			foreach (var column in columnDefinitions) {
				canvas.SaveState ();
				try {
					var cellSize = new NGraphics.Size (column.DisplayState.Width, columnHeight);
					CanvasEx.Translate (canvas, columnX, 0);
					this.DeleteVector (canvas, cellSize, column, this.routeData.MaxRouteLatency);
				} finally {
					canvas.RestoreState ();
				}
				columnX += column.DisplayState.Width;
			}
			PartitionTable packetLossColumn = null;
			double packetLossColumnX = 0;
			for (var rowIndex = 0; rowIndex < stateRows.Count; rowIndex++) {
				columnX = 0;
				foreach (var column in columnDefinitions) {
					// The packet-loss column is not drawn per row. Its last occurrence and its x
					// are recorded so FormatImage can draw one strip over all rows at the end.
					if (ProcessOptions.PublishGroup (column.Definition) != null) {
						// Skip due to special case packet loss column drawn at end.
						packetLossColumn = column;
						packetLossColumnX = columnX;
					} else {
						canvas.SaveState ();
						try {
							var cellSize = new NGraphics.Size (column.DisplayState.Width, columnHeight);
							CanvasEx.Translate (canvas, columnX, (rowIndex + 1) * columnHeight);
							var isStatusColumn = DirectoryInvoker.PublishGroup (column.Definition) != null;
							if (isStatusColumn) {
								// Position row.
								CanvasEx.Translate (canvas, 3, 0);
								// Status cells are shifted 3 right and narrowed by 3 so the ball
								// clears the left divider.
								cellSize.Width -= 3;
								// Colour drawn with a full row height.
								if (stateRows [rowIndex].Average >= 0) {
									// A ball is drawn only for a non-negative average on a
									// non-empty host with at least one packet.
									if (!stateRows [rowIndex].Host.IsEmpty () && stateRows [rowIndex].TotalPacketCount > 0) {
										// Draw colour ball.
										var avg = stateRows [rowIndex].Average;
										var measData = NGraphics.Colors.Clear;
										// Below warn, below critical, and otherwise: the same
										// three brushes as the header legend bars.
										if (avg < this.displaySettings.LatencyLevelWarn) {
											measData = DockingPaneStream.PublishGroup (MenuItemToken.colorInstance);
										} else if (avg < this.displaySettings.LatencyLevelCritical) {
											measData = DockingPaneStream.PublishGroup (MenuItemToken.rootNode);
										} else {
											measData = DockingPaneStream.PublishGroup (MenuItemToken.queryHandle);
										}
										// Measure an integer column.
										var decWidth = canvas.MeasureText (".", axisLabelFont).Width;
										var hopWidth = canvas.MeasureText (stateRows [rowIndex].Hop.ToString (), axisLabelFont).Width;
										if (viewModel.ForSummary)
											hopWidth = decWidth;
										canvas.DrawEllipse (new Rect (0, 1, columnHeight - 2, columnHeight - 2), null, new SolidBrush (measData));
										// Draw a bar behind the circle for remaining digits.
										if (hopWidth > decWidth) {
											CanvasEx.DrawRectangle (canvas, new Rect ((columnHeight - 2) / 2, 1, hopWidth - decWidth, columnHeight - 2), null, new SolidBrush (measData));
											canvas.DrawEllipse (new Rect (hopWidth - decWidth, 1, columnHeight - 2, columnHeight - 2), null, new SolidBrush (measData));
										}
									}
								}
							}
							// In summary mode the status column shows only the ball, with no text.
							if (!isStatusColumn || !viewModel.ForSummary) {
								this.SaveServer (canvas, cellSize, stateRows [rowIndex], column);
							}
						} finally {
							canvas.RestoreState ();
						}
					}
					columnX += column.DisplayState.Width;
				}
			}
			if (routeData.FinalDestinationReached) {
				// Summary row below the last hop.
				canvas.SaveState ();
				try {
					// The summary row sits below the last hop row, one unit down and one unit
					// shorter. Last requires at least one row whenever FinalDestinationReached is
					// set.
					CanvasEx.Translate (canvas, 0, (stateRows.Count + 1) * columnHeight + 1.0);
					var targetRow = stateRows.Last ();
					var statusSize = new NGraphics.Size (size.Width, columnHeight - 1);
					this.SaveTextFile (canvas, statusSize, targetRow, columnDefinitions);
				} finally {
					canvas.RestoreState ();
				}
			}
			if (packetLossColumn != null) {
				canvas.SaveState ();
				try {
					// The loss strip starts below the header row and spans every hop row in a
					// single call.
					CanvasEx.Translate (canvas, packetLossColumnX, columnHeight);
					var plDrawSize = new NGraphics.Size (packetLossColumn.DisplayState.Width, (columnHeight * stateRows.Count));
					this.FormatImage (canvas, plDrawSize, stateRows, columnHeight, this.routeData.MaxRouteLatency, this.routeData.ZeroSamplesInSet);
				} finally {
					canvas.RestoreState ();
				}
			}
		}
	}
}
