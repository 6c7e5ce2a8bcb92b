/*
 * Places a small translucent triangle button at the right edge of the given ContextSettings
 * canvas, keeps it vertically centred and sized to the canvas height, and fades it in or out when
 * PublishGroup changes. Hovering swaps its fill to a blue brush and back again on leave. A left
 * click goes through a BuilderInvoker command, is accepted only while PublishGroup is true, and
 * raises QuoteDrive. Visibility follows the opacity fade but is switched only in the animation's
 * Completed handler, so it lags the PublishGroup value by the fade time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace IxdaRex
{
  public class ControlHelper
  {
    public ControlHelper(ContextSettings timeGraph)
    {
      // Black with alpha 50 of 255 gives the faint resting fill, while the DeepSkyBlue brush is
      // used only while the mouse is over the triangle.
      var highlightColor = Colors.Black;
      highlightColor.A = 50;
      mHighlightBrush = new SolidColorBrush(highlightColor);
      mHighlightBrushDnD = new SolidColorBrush(Colors.DeepSkyBlue);

      mTimeGraph = timeGraph;
      mTriangle = new Polygon()
      {
        Stretch = Stretch.Fill,
        Fill = mHighlightBrush,
        Opacity = kShowOpacity,
        Width = kButtonSideLength,
        Height = kButtonSideLength,
        // Initially hidden
        Visibility = Visibility.Hidden,
        Points = new PointCollection(new Point[] { new Point(0, 0), new Point(kButtonSideLength, kButtonSideLength / 2), new Point(0, kButtonSideLength) })
      };

      mTriangle.MouseEnter += OnMouseEnter;
      mTriangle.MouseLeave += mTriangle_MouseLeave;
      // The command's CanExecute reads PublishGroup, so left clicks are ignored while the button
      // is disabled.
      mTriangle.InputBindings.Add(new MouseBinding(
        new BuilderInvoker()
        {
          CanExecuteDelegate = CanClick,
          ExecuteDelegate = OnTriangleClicked
        }, new MouseGesture() { MouseAction = MouseAction.LeftClick }));
      mTimeGraph.SizeChanged += mTimeGraph_SizeChanged;
      mTimeGraph.Children.Add(mTriangle);

      Panel.SetZIndex(mTriangle, 8);

      // The top offset set here is replaced on every SizeChanged by the vertical centring in
      // mTimeGraph_SizeChanged.
      Canvas.SetTop(mTriangle, kButtonMargin);
      Canvas.SetRight(mTriangle, kButtonMargin);
    }

    private void mTriangle_MouseLeave(object sender, MouseEventArgs e)
    {
      mTriangle.Fill = mHighlightBrush;
    }

    private void OnMouseEnter(object sender, MouseEventArgs e)
    {
      mTriangle.Fill = mHighlightBrushDnD;
    }

    private void mTimeGraph_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Height is the canvas height minus both margins, clamped to 15..60: a 40-high canvas gives
      // 32 and a top of 20 - 16 = 4, a 10-high canvas gives 15, and a 100-high canvas gives 60.
      // Width stays 13, and Stretch.Fill scales the points to the new height.
      mTriangle.Height = Math.Min(Math.Max(kButtonMinSideLength, mTimeGraph.ActualHeight - kButtonMargin * 2), kButtonMaxSideLength);
      Canvas.SetTop(mTriangle, mTimeGraph.ActualHeight / 2 - mTriangle.Height / 2);
    }

    public bool PublishGroup
    {
      get { return mIsEnabled; }
      set
      {
        mIsEnabled = value;
        UpdateButton();
      }
    }

    private void UpdateButton()
    {
      // The fade starts from the current opacity, so a toggle during a running fade continues from
      // where it is, heading to 0.4 when enabled or 0 when disabled over 100 ms.
      var showHideSource = mTriangle.Opacity;
      var showHideDest = mIsEnabled ? kShowOpacity : kHideOpacity;
      var da = new DoubleAnimation(showHideSource, showHideDest, new Duration(TimeSpan.FromMilliseconds(mIsEnabled ? kOpacityShowDelayMs : kOpacityHideDelayMs)));
      da.Completed += OnAnimationCompleted;
      mTriangle.BeginAnimation(Polygon.OpacityProperty, da);
    }

    private void OnAnimationCompleted(object sender, EventArgs e)
    {
      mTriangle.Visibility = mIsEnabled ? Visibility.Visible : Visibility.Hidden;
    }

    private bool CanClick()
    {
      return PublishGroup;
    }
    #region private members
    private Polygon mTriangle;
    private Brush mHighlightBrush;
    private Brush mHighlightBrushDnD;
    private bool mIsEnabled;
    private const double kOpacityShowDelayMs = 100;

    private ContextSettings mTimeGraph;
    private const double
      kButtonMaxSideLength = 60,
      kButtonMinSideLength = 15,
      kButtonSideLength = 13,
      kButtonMargin = 4;

    private const float kOpacityClosedDnD = 0.4f, kShowOpacity = kOpacityClosedDnD, kHideOpacity = 0;
    private const double kOpacityHideDelayMs = 100;

    public event Action QuoteDrive;
    private void OnTriangleClicked()
    {
      QuoteDrive();
    }
    #endregion
  }

  /// <summary>
  /// Minimal ICommand that forwards CanExecute and Execute to the two delegates and ignores the
  /// parameter, so both delegates must be set before the command is queried or run.
  /// </summary>
  class BuilderInvoker : ICommand
  {
    public Func<bool> CanExecuteDelegate { get; set; }
    public Action ExecuteDelegate { get; set; }
    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) => CanExecuteDelegate();

    public void Execute(object parameter) => ExecuteDelegate();
  }
}
