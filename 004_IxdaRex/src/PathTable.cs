/*
 * Draws a visible-range marker on a ContextSettings canvas: two thin bracket polylines at the left
 * and right edges of the current view, and two horizontal lines covering the areas outside it, all
 * near the bottom. NavigateControl positions them from the parent graph's view and full time
 * range. QuoteDrive fades them in quickly and starts a timer, and when that timer ticks they fade
 * out again, so they show briefly after each move. The constructor also starts the timer, so the
 * markers fade out once shortly after creation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace IxdaRex
{
  public class PathTable
  {
    public PathTable(ContextSettings timeGraph)
    {
      mTimeGraph = timeGraph;
      // The first bracket's middle bends right and the second's bends left, so both point into the
      // visible range; the points span 2 by 12 inside a 3 by 13 box.
      mTriange1 = new Polyline() { Stroke = PathBrush, StrokeThickness = TriangleBorderThickness, Opacity = kTriangleShowOpacity, Width = TriangleWidth, Height = TriangleHeight, Points = new PointCollection(new Point[] { new Point(0, 0), new Point(2, 3), new Point(2, 9), new Point(0, 12) }) };
      mTimeGraph.Children.Add(mTriange1);
      mTriange2 = new Polyline() { Stroke = PathBrush, StrokeThickness = TriangleBorderThickness, Opacity = kTriangleShowOpacity, Width = TriangleWidth, Height = TriangleHeight, Points = new PointCollection(new Point[] { new Point(2, 0), new Point(0, 3), new Point(0, 9), new Point(2, 12) }) };
      mTimeGraph.Children.Add(mTriange2);

      mHilightLineLeft = new Line() { Stroke = PathBrush, StrokeThickness = 2, Opacity = kTriangleShowOpacity };
      int index = mTimeGraph.Children.Add(mHilightLineLeft);
      mHilightLineRight = new Line() { Stroke = PathBrush, StrokeThickness = 2, Opacity = kTriangleShowOpacity };
      mTimeGraph.Children.Add(mHilightLineRight);

      Panel.SetZIndex(mHilightLineLeft, 8);
      Panel.SetZIndex(mHilightLineRight, 8);
      Panel.SetZIndex(mTriange1, 8);
      Panel.SetZIndex(mTriange2, 8);

      Canvas.SetBottom(mHilightLineLeft, 10);
      Canvas.SetBottom(mHilightLineRight, 10);
      Canvas.SetBottom(mTriange1, 4);
      Canvas.SetBottom(mTriange2, 4);
      mDisplayTimer = new DispatcherTimer();
      mDisplayTimer.Interval = TimeSpan.FromMilliseconds(kTriangleShowDelayMs);
      mDisplayTimer.Tick += mDisplayTimer_Tick;
      mDisplayTimer.Start();
    }

    private static readonly SolidColorBrush PathBrush = Brushes.Black;

    private void mDisplayTimer_Tick(object sender, EventArgs e)
    {
      // Stopping the timer makes the fade-out run once per start. One animation instance drives
      // all four shapes so they fade in step, going from the first bracket's current opacity to 0
      // over 800 ms.
      mDisplayTimer.Stop();
      var opacityAnimation = new DoubleAnimation(mTriange1.Opacity, 0,
              new Duration(TimeSpan.FromMilliseconds(kTriangleShowDelayMs)));
      mTriange1.BeginAnimation(Polyline.OpacityProperty, opacityAnimation);
      mTriange2.BeginAnimation(Polyline.OpacityProperty, opacityAnimation);
      mHilightLineLeft.BeginAnimation(Line.OpacityProperty, opacityAnimation);
      mHilightLineRight.BeginAnimation(Line.OpacityProperty, opacityAnimation);
    }
    public void QuoteDrive()
    {
      // Starting the timer here schedules the tick that fades the markers out about 800 ms later,
      // while this fade-in to 0.25 takes only 100 ms.
      mDisplayTimer.Start();
      var opacityAnimation = new DoubleAnimation(mTriange1.Opacity, kTriangleShowOpacity,
              new Duration(TimeSpan.FromMilliseconds(kTriangleShowMoveDelayMs)));
      mTriange1.BeginAnimation(Polyline.OpacityProperty, opacityAnimation);
      mTriange2.BeginAnimation(Polyline.OpacityProperty, opacityAnimation);
      mHilightLineLeft.BeginAnimation(Line.OpacityProperty, opacityAnimation);
      mHilightLineRight.BeginAnimation(Line.OpacityProperty, opacityAnimation);
    }
    public void NavigateControl()
    {
      var chartVM = mTimeGraph.ParentTimeGraph.GraphVM;
      var timeRange = chartVM.MostRecentTime - chartVM.OldestPossibleTime;
      // A zero range would divide by zero below, so in that case the markers keep their previous
      // positions.
      if (timeRange == TimeSpan.Zero)
        return;

      // Edges are fractions of the full range scaled to the canvas width: with a range of 0..100
      // s, a view of 25..75 s and a width of 400, viewLeftX is 100 and viewRightX is 300. The left
      // bracket then starts at 100 - 3 + 1 = 98, the right bracket at 300, and the lines run over
      // 0..99 and 301..400.
      var viewLeft = (chartVM.ViewLeftTime - chartVM.OldestPossibleTime).TotalMilliseconds / timeRange.TotalMilliseconds;
      var viewRight = (chartVM.ViewRightTime - chartVM.OldestPossibleTime).TotalMilliseconds / timeRange.TotalMilliseconds;
      var viewLeftX = mTimeGraph.ActualWidth * viewLeft;
      var viewRightX = mTimeGraph.ActualWidth * viewRight;

      Canvas.SetLeft(mTriange1, viewLeftX - mTriange1.Width + 1);
      Canvas.SetLeft(mTriange2, viewRightX);
      mHilightLineLeft.X1 = 0;
      mHilightLineLeft.X2 = viewLeftX - 1;

      mHilightLineRight.X1 = viewRightX + 1;
      mHilightLineRight.X2 = mTimeGraph.ActualWidth;
    }

    #region private members

    private ContextSettings mTimeGraph;
    private Polyline mTriange1;
    private Line mHilightLineLeft;
    private Polyline mTriange2;
    private Line mHilightLineRight;
    private const double TriangleWidth = 3d, TriangleHeight = 13d, TrianglePointMargin = 2d, TriangleBorderThickness = 2d;
    private const float kTriangleShowOpacity = 0.25f;

    private const int kTriangleZIndex = 8;

    // How long the whole thing shows after a move
    private const double kTriangleShowDelayMs = 800;

    private const double kTriangleShowMoveDelayMs = 100;

    private DispatcherTimer mDisplayTimer;
    #endregion
  }
}
