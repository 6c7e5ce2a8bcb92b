/*
 * A Canvas that renders a jitter graph into a WriteableBitmap shown through a single Image child.
 * AllocateFile invalidates the visual, and OnRender then redraws everything: it fetches the pings
 * from the CommandDictionary, picks the vertical scale, raises QuoteDrive when that scale changes,
 * draws a dashed target line and draws one vertical stroke per ping column. GetDisplaySettings
 * must be assigned before the first render, because the drawing code calls it directly.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CoreLib;
using Seldevel.Settings;

namespace IxdaRex
{
  public class SymbolSite : Canvas
  {
    public static readonly Color HighestRouteColor = ProcessStream.QuoteDrive(MenuItemToken.activePropStore);
    public static readonly Color PingLineColor = ProcessStream.QuoteDrive(MenuItemToken.cancelHeader);

    public SymbolSite(CommandDictionary timeGraph)
    {
      mTimeGraph = timeGraph;
      mWbImage = new Image();
      mWbImage.HorizontalAlignment = HorizontalAlignment.Left;
      mWbImage.VerticalAlignment = VerticalAlignment.Top;
      mWbImage.Stretch = Stretch.None;
      RenderOptions.SetBitmapScalingMode(mWbImage, BitmapScalingMode.NearestNeighbor);
      RenderOptions.SetEdgeMode(mWbImage, EdgeMode.Aliased);
      Children.Add(mWbImage);
    }

    private WriteableBitmap GetClearedBitmap()
    {
      // The bitmap is rebuilt only when the integer-truncated size changes, and is never smaller
      // than 1 by 1 pixel; otherwise the existing bitmap is cleared and reused.
      if (mWb == null || mWbImage.Width != (int)ActualWidth || mWbImage.Height != (int)ActualHeight)
      {
        mWbImage.Width = (int)ActualWidth;
        mWbImage.Height = (int)ActualHeight;
        double dpi = 96;
        mWb = new WriteableBitmap((int)Math.Max(1, ActualWidth), (int)Math.Max(1, ActualHeight), dpi, dpi, PixelFormats.Pbgra32, null);
        mWbImage.Source = mWb;
      }
      else
        mWb.Clear();
      return mWb;
    }

    public void AllocateFile()
    {
      InvalidateVisual();
    }
    protected override void OnRender(DrawingContext dc)
    {
      base.OnRender(dc);
      DrawJitter();
    }
    private void DrawJitter()
    {
      WriteableBitmap wb = GetClearedBitmap();

      // Generate jitter
      var pingsToDisplay = mTimeGraph.NavigateDisk();
      float maxJitter = 0;

      // The scale is ScaleJitterMS when that is positive; otherwise it is the largest ping jitter,
      // which stays 0 if no ping has a positive jitter.
      var displaySettings = GetDisplaySettings();
      if (displaySettings.ScaleJitterMS > 0)
        maxJitter = displaySettings.ScaleJitterMS;
      else
      {
        foreach (var b in pingsToDisplay)
        {
          if (b.Jitter > maxJitter)
            maxJitter = b.Jitter;
        }
      }

      // QuoteDrive fires with the new maximum only when the scale differs from the previous
      // render, and PublishGroup returns that same stored value.
      if (mCurrentMaxJitter != maxJitter)
      {
        mCurrentMaxJitter = maxJitter;
        QuoteDrive?.Invoke(maxJitter);
      }

      using (BitmapContext bc = wb.GetBitmapContext())
      {
        // Values map to rows as height - round(value / maxJitter * height): with a height of 100
        // and maxJitter 80, a target of 20 lands on row 75 and a value of 80 lands on row 0.
        int y = (int)(ActualHeight - Math.Round(displaySettings.JitterGraphTargetLine / maxJitter * ActualHeight));
        for (int x = 0; x < (int)ActualWidth; x += 3)
        {
          wb.DrawLineAa(x * 3, y, x * 3 + 3, y, PingLineColor, 1);
        }

        foreach (var p in pingsToDisplay)
        {
          // Plot a line at previous value
          if (p.HasData || p.HasLostPackets)
          {
            int jitter;
            // Zero jitter maps straight to the bottom row, and a NaN connector collapses the
            // stroke onto the jitter row.
            if (p.Jitter != 0)
              jitter = (int)(ActualHeight - Math.Round(p.Jitter / maxJitter * ActualHeight));
            else
              jitter = (int)ActualHeight;
            int jitterConnector;
            if (!float.IsNaN(p.JitterConnector))
              jitterConnector = (int)(ActualHeight - Math.Round(p.JitterConnector / maxJitter * ActualHeight));
            else
              jitterConnector = jitter;
            // Both ends use BucketNumber as the column, so each ping becomes a vertical segment
            // running from its jitter row to its connector row.
            int prev1 = p.BucketNumber;
            int prev2 = p.BucketNumber;
            wb.DrawLineAa(prev1, jitter, prev2, jitterConnector, HighestRouteColor, 1);
          }
        }
      }
    }

    public float PublishGroup
    {
      get { return mCurrentMaxJitter; }
    }

    public event Action<float> QuoteDrive;
    public Func<DisplaySettings> GetDisplaySettings { get; set; }
    #region private members
    private Image mWbImage;

    private WriteableBitmap mWb;
    CommandDictionary mTimeGraph;
    private float mCurrentMaxJitter = 0;
    #endregion
  }
}
