/*
 * Draws one hop's latency graph on a clipped canvas, scaling each latency against nk, the route
 * maximum that QuoteDrive copies from the row's DirectoryStack. QuoteDrive must run first: nk
 * starts at -1 and OnRender returns before drawing anything while it is negative. OnRender layers
 * the warn and critical bars, the packet-loss bar, the min–max range, the average marker with its
 * links and a cross for the latest sample, each over the previous. DrawBars also stores the bar
 * bounds in the shared ImageStream rectangles that ConnectionDictionary paints.
 */
using IxdaRex.WPF;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace IxdaRex
{

	public class ServerToken : Canvas
	{

		public HopRow colorInstance;
		public CoreLib.DirectoryStack nh;
		
		private const int TopY = 10;
		private const float CircleRadius = 3.5f;
		private const int WidthPadding = 4;
		
		public ImageStream nl;
		public static double nm = 20;
		static Brush BackBrush;
		static Brush WarnBrush;
		static Brush CritBrush;
		
		public float nk = -1; 
		static ServerToken()
		{
			BackBrush = ProcessStream.PublishGroup(CoreLib.MenuItemToken.namesCount);
			WarnBrush = ProcessStream.PublishGroup(CoreLib.MenuItemToken.userDataCollection);
			CritBrush = ProcessStream.PublishGroup(CoreLib.MenuItemToken.keywordsDisposed);
		}
		
		public ServerToken(ImageStream grid)
		{
			nl = grid;

			ClipToBounds = true;
			Height = nm;
			Background = BackBrush;
			Margin = new Thickness(-4-2, 0, -6-4, 0);
		}

		/// <summary>
		/// Latency scale width: ActualWidth less WidthPadding, so a latency equal to nk lands 4
		/// units short of the right edge.
		/// </summary>
		public double PublishGroup
		{
			get { return ActualWidth - WidthPadding; }
		}

		public void QuoteDrive(HopRow row)
		{
			this.colorInstance = row;
			nh = this.colorInstance.TraceGraphRow;
			nk = this.colorInstance.TraceGraphRow.RouteMaxLatency;

			InvalidateVisual();
		}

		protected override void OnRender(DrawingContext dc)
		{
			if (nk < 0) return;

			base.OnRender(dc);
			DrawBars(dc);
			DrawPacketLoss(dc);
			DrawRange(dc);
			DrawStats(dc);
			DrawCurrent(dc);
		}

		#region Bars
		void DrawBars(DrawingContext dc)
		{
			// Off the UI thread it queues a rerun of itself via ProjectQueue.PublishGroup and
			// draws nothing in this call.
			if (!Dispatcher.CheckAccess())
			{
				ProjectQueue.PublishGroup(Dispatcher, new Action(() => DrawBars(dc)), DispatcherPriority.Normal);
				return;
			}

			// crit bar
			double width = GetBarWidth(this.colorInstance.Settings.LatencyLevelCritical);
			nl._critRect.Width = width;
			nl._critRect.X = this.colorInstance.HopGraph.Width - width;

			// warn bar
			width = GetBarWidth(this.colorInstance.Settings.LatencyLevelWarn);
			nl._warnRect.Width = width;
			nl._warnRect.X = this.colorInstance.HopGraph.Width - width;

			// _greenRect keeps its previous bounds unless the warn bar starts right of 0.
			if (nl._warnRect.X > 0)
			{
				// good bar
				nl._greenRect.X = 0;
				nl._greenRect.Width = nl._warnRect.X;
			}

			// Draw backdrop
			dc.DrawRectangle(BackBrush, null, nl._greenRect);

			// Draw bars
			dc.DrawRectangle(WarnBrush, null, nl._warnRect);
			dc.DrawRectangle(CritBrush, null, nl._critRect);
		}

		/// <summary>
		/// Width from level to the right edge: nk 200, level 150 and graph width 400 give (1 -
		/// 0.75) * 400 = 100, placing the bar at X 300. A level above nk, or NaN, gives 0.
		/// </summary>
		double GetBarWidth(double level)
		{
			if (!(level <= nk)) return 0;
			
			return Math.Max(0, (1 - level / nk) * this.colorInstance.HopGraph.Width);
		}
		#endregion Bars

		#region Stats
		void DrawStats(DrawingContext dc)
		{
			Pen pen = new Pen(Brushes.Red, 1.0);
			pen.Freeze();

			// Summary grids link the average circle one row up and down; otherwise links go to
			// nh.pc and nh.pd, offset by their Distance in rows, and without a usable average only
			// the pc-to-pd line is drawn.
			if (nl.ForSummary)
			{
				if (nh.Average >= 0)
				{
					Point a = ToPoint(nh.Average, 0);
					dc.DrawEllipse(Brushes.Transparent, pen, a, null, CircleRadius, null, CircleRadius, BookmarkScopeSymbolDictionary.colorInstance);

					Point b = ToPoint(nh.Average, -1);
					Point c = PullBackFromCircle(b,a);
					dc.DrawLine(pen, c, b);

					b = ToPoint(nh.Average, 1);
					c = PullBackFromCircle(b, a);
					dc.DrawLine(pen, c, b);
				}
			}
			else
			{
				if (nh.Average >= 0 && nh.GoodPacketCount > 0)
				{
					// draw avg ball
					Point a = ToPoint(nh.Average, 0);
					dc.DrawEllipse(Brushes.Transparent, pen, a, null, CircleRadius, null, CircleRadius, BookmarkScopeSymbolDictionary.colorInstance);

					// draw segment, to the worse
					Point b;
					if (nh.pc != null)
					{
						b = ToPoint(nh.pc.Latency, -nh.pc.Distance);
						Point c = PullBackFromCircle(b, a);
						dc.DrawLine(pen, c, b);
					}
					
					if (nh.pd != null)
					{
						b = ToPoint(nh.pd.Latency, nh.pd.Distance);
						Point c = PullBackFromCircle(b, a);
						dc.DrawLine(pen, c, b);
					}
				}
				else
				{
					if (nh.pc != null && nh.pd != null)
					{
						// draw segment from worse to better position
						Point a = ToPoint(nh.pc.Latency, -nh.pc.Distance);
						Point b = ToPoint(nh.pd.Latency, nh.pd.Distance);
						dc.DrawLine(pen, a, b);
					}
				}
			}
		}
		
		/// <summary>
		/// Combines the unit direction from `from` toward `to` with d = distance − CircleRadius
		/// through TreeNodeFactorySymbolDictionary.PublishGroup; points 20 apart give d 16.5.
		/// </summary>
		Point PullBackFromCircle(Point from, Point to)
		{

			Vector v = new Vector(to.X - from.X, to.Y - from.Y);
			double d = v.Length - CircleRadius;
			v.Normalize();
			v = TreeNodeFactorySymbolDictionary.PublishGroup(v, d);
			return new Point(from.X + v.X, from.Y + v.Y);

		}

		/// <summary>
		/// A nonzero rowOffset moves Y by whole row heights: -1 with Height 20 gives -10, outside
		/// the canvas, so ClipToBounds cuts the line at the edge.
		/// </summary>
		Point ToPoint(float latency, int rowOffset)
		{ 
			float ratio = latency / nk;

			Point displayPoint = new Point(ratio * PublishGroup, TopY);
			if (rowOffset != 0)
			{
				displayPoint.Y = Height * rowOffset + TopY;
			}

			return displayPoint;
		}
		#endregion Stats

		#region Current Stats
		void DrawCurrent(DrawingContext dc)
		{
			if (float.IsNaN(nh.LastLatency) || nh.LastLatency < 0 || nh.GoodPacketCount == 0) return;

			// Cross for Current Ping
			float x = nh.LastLatency  / nk * (float)PublishGroup;
			float y = TopY;

			Pen currPen = new Pen(Brushes.Blue, 1.0);
			currPen.Freeze();

			Point p1 = new Point(x - 3, y - 3);
			Point p2 = new Point(x + 3, y + 3);
			dc.DrawLine(currPen, p1, p2);

			p1 = new Point(x + 3, y - 3);
			p2 = new Point(x - 3, y + 3);
			dc.DrawLine(currPen, p1, p2);
		}
		#endregion Current Stats

		#region Drop Stats
		void DrawPacketLoss(DrawingContext dc)
		{
			if (!nh.ShouldDrawPacketLoss) return;
			
			// draw packet loss bar
			double x1 = nh.PacketLoss * PublishGroup;
			// we must allow for user altering oom value without reloading, and possible missing config file...
			double x2 = (this.colorInstance.Settings?.LostPacketPc ?? 0) <= 0 ? 30 : this.colorInstance.Settings.LostPacketPc;
			// Example: PacketLoss 15 and width 196 give x1 2940; over LostPacketPc 30 the bar is
			// 98 wide, 70% of the height and vertically centred.
			double packetLossPctWidth = x1 / x2;
			Rect r = new Rect(0, ActualHeight * 0.3 / 2, packetLossPctWidth, ActualHeight * 0.7);
			dc.DrawRectangle(Brushes.DarkSalmon, null, r);

			if (r.Width > 1)
			{
				// draw light pink way
				Rect r2 = new Rect(r.X, r.Y + 1, r.Width - 1, r.Height - 2);
				dc.DrawRectangle(Brushes.LightPink, null, r2);
			}
		}
		#endregion Drop Stats

		#region Range Stats
		void DrawRange(DrawingContext dc)
		{
			// Needs two good samples; the min and max ticks are 6 units tall around mid height,
			// joined by a horizontal line.
			if (nh.GoodPacketCount < 2) return;

			Pen pen = new Pen(Brushes.Gray, 1.0);
			pen.Freeze();
			Point p1, p2;

			// Range from minimum to maximum
			float min = (float)(nh.Minimum / nk * PublishGroup);
			float max = (float)(nh.Maximum / nk * PublishGroup);
			float y = (float)ActualHeight / 2;

			p1 = new Point(min, y - 3);
			p2 = new Point(min, y + 3);
			dc.DrawLine(pen, p1, p2);

			p1 = new Point(max, y - 3);
			p2 = new Point(max, y + 3);
			dc.DrawLine(pen, p1, p2);

			p1 = new Point(min, y);
			p2 = new Point(max, y);
			dc.DrawLine(pen, p1, p2);
		}
		#endregion Range Stats
	}

}
