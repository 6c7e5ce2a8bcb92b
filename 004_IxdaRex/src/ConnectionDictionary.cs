/*
 * Lays two reduced-size labels, one left- and one right-aligned, over a parent grid and paints the
 * ImageStream's _greenRect, _warnRect and _critRect behind them with fixed brushes. QuoteDrive
 * drives all updates: it acts only when the column width or loss value changes, fits the label
 * texts into the column and then rebuilds Clip so only wedges around the visible labels show. The
 * rectangles' bounds are set elsewhere; OnRender draws whatever they currently hold.
 */
using IxdaRex.WPF;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxdaRex
{
	public class ConnectionDictionary : Grid
	{
		TextBlock latencyText, lossText;
		public ImageStream np;
		public Grid nq;
		double lastWidth;
		private GridViewColumn column;
		float lastLoss;

		public ConnectionDictionary(Grid parent, ImageStream grid, GridViewColumn gridColumn)
		{
			column = gridColumn;
			nq = parent;
			np = grid;

			VerticalAlignment = VerticalAlignment.Stretch;
			HorizontalAlignment = HorizontalAlignment.Stretch;

			Height = 20;

			this.latencyText = new TextBlock();
			this.latencyText.FontSize *= 0.85;
			this.latencyText.Text = MemoryConverter.PublishGroup(18657);
			this.latencyText.Padding = new Thickness(2, 4, 2, 0);
			this.latencyText.HorizontalAlignment = HorizontalAlignment.Left;

			lossText = new TextBlock();
			lossText.Text = MemoryConverter.PublishGroup(18657);
			lossText.FontSize *= 0.85;
			lossText.Padding = new Thickness(2, 4, 2, 0);
			lossText.HorizontalAlignment = HorizontalAlignment.Right;

			this.Children.Add(this.latencyText);
			this.Children.Add(lossText);
			nq.Children.Add(this);
		}

		
		
		static Brush GoodBrush = ProcessStream.PublishGroup(CoreLib.MenuItemToken.uriInstance), WarnBrush = ProcessStream.PublishGroup(CoreLib.MenuItemToken.previousCancel), CritBrush = ProcessStream.PublishGroup(CoreLib.MenuItemToken.uriSet);
		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);

			dc.DrawRectangle(GoodBrush, null, np._greenRect);
			dc.DrawRectangle(WarnBrush, null, np._warnRect);
			dc.DrawRectangle(CritBrush, null, np._critRect);
		}

		/// <summary>
		/// Each visible, measured, non-empty label adds a closed wedge: the left one spans 0 to the
		/// label width at the top and 15 more at the bottom; the right one mirrors it inward from
		/// lastWidth + 10. With no figures the clip is empty and nothing of the control shows.
		/// </summary>
		void UpdateClip()
		{
			PathGeometry geom = new PathGeometry();
			if (latencyText.Visibility == Visibility.Visible && latencyText.ActualWidth > 0 && !string.IsNullOrEmpty(latencyText.Text))
			{
				PathFigure fig = new PathFigure();
				fig.StartPoint = new Point(0, 0);
				fig.IsClosed = true;
				fig.Segments.Add(new LineSegment(new Point(0, Height), false));
				fig.Segments.Add(new LineSegment(new Point(latencyText.ActualWidth + 15, Height), false));
				fig.Segments.Add(new LineSegment(new Point(latencyText.ActualWidth, 0), false));
				geom.Figures.Add(fig);
			}

			if (lossText.Visibility == Visibility.Visible && lossText.ActualWidth > 0 && !string.IsNullOrEmpty(lossText.Text))
			{
				PathFigure fig = new PathFigure();
				fig.StartPoint = new Point(lastWidth + 10, 0);
				fig.IsClosed = true;
				fig.Segments.Add(new LineSegment(new Point(lastWidth + 10, Height), false));
				fig.Segments.Add(new LineSegment(new Point(lastWidth - (lossText.ActualWidth + 15), Height), false));
				fig.Segments.Add(new LineSegment(new Point(lastWidth - lossText.ActualWidth, 0), false));
				geom.Figures.Add(fig);
			}

			Clip = geom;
		}

		public void QuoteDrive(float loss)
		{
			// Both stored values start at 0, so a first call with loss 0 before the column has a
			// width returns here.
			if (column.ActualWidth == this.lastWidth && this.lastLoss == loss)
				return;

			this.lastLoss = loss;
			lastWidth = column.ActualWidth;
			double a = 85;
			if (lastWidth < a)
			{
				Visibility = Visibility.Hidden;
				return;
			}
			Visibility = Visibility.Visible;
			
			// Example: width 200 leaves 115; a 40-wide loss label leaves 75, so an 80-wide latency
			// text falls back to the shorter string, then to empty. UpdateLayout refreshes
			// ActualWidth after each change.
			double space = lastWidth - 85;

			this.latencyText.Text = MemoryConverter.PublishGroup(18657);
			this.latencyText.UpdateLayout();

			this.lossText.Text = OptionsDesigner.PublishGroup(loss.ToString(MemoryConverter.PublishGroup(18666)), MemoryConverter.PublishGroup(18671));
			this.lossText.UpdateLayout();
			space -= this.lossText.ActualWidth;

			if (this.latencyText.ActualWidth > space)
			{
				this.latencyText.Text = MemoryConverter.PublishGroup(13362);
				this.latencyText.UpdateLayout();

				if (this.latencyText.ActualWidth > space)
				{
					this.latencyText.Text = string.Empty;
					this.latencyText.UpdateLayout();
				}
			}

			space -= this.latencyText.ActualWidth;

			// If the labels still overflow, the loss label keeps only the formatted number,
			// without the part added by OptionsDesigner.PublishGroup.
			if (space < 0)
			{
				this.lossText.Text = loss.ToString(MemoryConverter.PublishGroup(18666));
				this.lossText.UpdateLayout();
			}

			InvalidateVisual();
			UpdateClip();
		}
	}
}
