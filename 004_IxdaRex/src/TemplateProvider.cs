using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CoreLib;
using Seldevel.Settings;

namespace IxdaRex
{
  /// <summary>
  /// The route graph under a time graph: one bar per bucket, as high as the route is long, drawn
  /// in the route colour where the route differs from the bucket before.
  /// </summary>
  public class TemplateProvider : Canvas
  {
    private readonly CommandDictionary mTimeGraph;

    public TemplateProvider(CommandDictionary timeGraph)
    {
      mTimeGraph = timeGraph;
    }

    public Func<DisplaySettings> GetDisplaySettings { get; set; }

    /// <summary>
    /// Draws the graph again.
    /// </summary>
    public void NavigateControl()
    {
      InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
      base.OnRender(dc);
      if (!mTimeGraph.RouteGraphEnabled)
        return;
      var buckets = mTimeGraph.NavigateDisk();
      short longest = 1;
      foreach (var bucket in buckets)
        longest = Math.Max(longest, bucket.RouteLength);
      var routePen = new Pen(new SolidColorBrush(SymbolSite.PingLineColor), 1);
      var changePen = new Pen(new SolidColorBrush(SymbolSite.HighestRouteColor), 1);
      long previousRoute = 0;
      foreach (var bucket in buckets)
      {
        if (!bucket.HasData)
          continue;
        var changed = previousRoute != 0 && bucket.RouteBitMask != previousRoute;
        previousRoute = bucket.RouteBitMask;
        var top = ActualHeight - bucket.RouteLength * ActualHeight / longest;
        dc.DrawLine(changed ? changePen : routePen, new Point(bucket.BucketNumber, ActualHeight), new Point(bucket.BucketNumber, top));
      }
    }
  }
}
