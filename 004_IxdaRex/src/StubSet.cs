/*
 * Draws a time graph into a bitmap, one column per bucket, inside the panel given to FindXmlFile,
 * which must run before the first render. Each UnregisterPlugin call resizes the bitmap to the
 * panel, fetches buckets for the current width and redraws. The last view end, period, latency
 * scale and point count are kept between calls. When the view end has moved while the latency
 * scale and point count stayed the same, drawn pixels are copied sideways and only newly exposed
 * columns are repainted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IxdaRex
{
    public class StubSet
    {
        public ContextSettings colorInstance;
        public CoreLib.CommandDictionary te;
        public NodeType tf;
        /// <summary>
        /// Previous view state, which UpdateShift compares with the current state to detect a
        /// sideways move.
        /// </summary>
        protected DateTime tg;
        protected TimeSpan th;
        protected float ti;
        protected int tj;
        /// <summary>
        /// Shift state shared by UpdateShift, CaptureShiftedPixels, RestoreShiftedPixels and the
        /// render: the column shift, the copied pixels and the write-back column.
        /// </summary>
        protected PackageAttribute tk = new PackageAttribute();
        private WriteableBitmap bitmap;
        private Image image;
        /// <summary>
        /// Device pixels per logical pixel; stays 1 unless the static flag to is set.
        /// </summary>
        private int pixelScale = 1;

        public StubSet(CoreLib.CommandDictionary data)
        {
            te = data;
        }

        public static Color tl = ProcessStream.QuoteDrive(CoreLib.MenuItemToken.nameDisposed);
        public static bool to = false;

        /// <summary>
        /// Bitmap pixel sizes; valid only after DisableDatabase has created the bitmap.
        /// </summary>
        public int PublishGroup => bitmap.PixelWidth;
        public int QuoteDrive => bitmap.PixelHeight;

        private void UpdateShift()
        {
            tk.PublishGroup();
            if (DialogScope.PublishGroup(th, te.ViewPeriod))
            {
                // Shift reuse requires the latency scale and point count of the previous render to
                // be unchanged.
                if (ti == te.MaxLatency && tj == te.PlotPointCount)
                {
                    TimeSpan shift = DirectoryTable.PublishGroup(tg, te.ViewRightTime);
                    if (WindowSerializerSymbolDictionary.PublishGroup(shift, TimeSpan.Zero))
                    {
                        // With 10000 ticks per point and a 30000-tick shift, tc = 3 and
                        // nextAddress = 3, so of 200 points nameAvailable = 197 columns keep their
                        // pixels.
                        tk.tc = (int)Math.Round((float)shift.Ticks / (float)te.TicksPerPoint);
                        tk.nextAddress = Math.Abs(tk.tc);
                        tk.nameAvailable = te.PlotPointCount - tk.nextAddress;
                        tk.colorInstance = true;
                    }
                }
            }
            // Stored after the comparison so that the next render compares against this one.
            tg = te.ViewRightTime;
            th = te.ViewPeriod;
            ti = te.MaxLatency;
            tj = te.PlotPointCount;
        }

        protected CoreLib.ResourceSettings[] AllocateFile(int pointCount)
        {
            // Set before UpdateShift so that a width change counts as a changed point count.
            te.PlotPointCount = pointCount;
            UpdateShift();
            return te.NavigateDisk();
        }

        public void FindXmlFile(ContextSettings panel)
        {
            this.colorInstance = panel; tf = panel.AllocateFile;
            if (image == null)
            {
                image = new Image();
                image.HorizontalAlignment = HorizontalAlignment.Left;
                image.VerticalAlignment = VerticalAlignment.Top;
                image.Stretch = Stretch.None;
                RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.NearestNeighbor);
                RenderOptions.SetEdgeMode(image, EdgeMode.Aliased);
                int index = this.colorInstance.Children.Add(image);
            }
            pixelScale = 1;
            if (to)
            {
                var presentationSource = PresentationSource.FromVisual(panel);

                if (presentationSource != null)
                {
                    // The cast truncates, so a scale of 1.5 gives 1.
                    pixelScale = (int)presentationSource.CompositionTarget.TransformToDevice.M11;
                }
            }
        }

        public void DisableDatabase()
        {
            int width = (int)colorInstance.ActualWidth, height = (int)colorInstance.ActualHeight;
            // The bitmap is recreated only for a non-empty panel whose size differs from the
            // image, which discards the drawn pixels.
            if (width > 0 && height > 0 && (image.Height != height || image.Width != width))
            {
                image.Height = height;
                image.Width = width;
                int pixelWidth = width * pixelScale, pixelHeight = height * pixelScale;
                // DPI rises with the pixel count so the image keeps its logical size: 300 by 100
                // at scale 2 gives 600 by 200 pixels at 192 DPI.
                double dpi = 96 * pixelScale;
                bitmap = new WriteableBitmap(pixelWidth, pixelHeight, dpi, dpi, PixelFormats.Pbgra32, TemplateTreeSymbolDictionary.colorInstance); image.Source = bitmap;
            }
        }

        private void CaptureShiftedPixels()
        {
            // For a negative tc the strip starts at column nextAddress and is written back at 0,
            // moving content left; otherwise it starts at 0 and is written back at nextAddress.
            Int32Rect rect = new Int32Rect(0, 0, tk.nameAvailable, QuoteDrive);
            if (tk.tc < 0)
            {
                tk.rootNode = 0;
                rect.X = tk.nextAddress;
            }
            else
            {
                tk.rootNode = tk.nextAddress;
            }
            int size = bitmap.BackBufferStride * QuoteDrive;
            if (tk.td == null || tk.queryHandle != size)
            {
                tk.td = ActivatorResolver.PublishGroup(size);
                tk.queryHandle = size;
            }
            bitmap.CopyPixels(rect, tk.td, bitmap.BackBufferStride, 0);
        }

        private void RestoreShiftedPixels()
        {
            Int32Rect rect = new Int32Rect(0, 0, tk.nameAvailable, QuoteDrive);
            // The strip is read from the start of the buffer, where CopyPixels packed it.
            bitmap.WritePixels(rect, tk.td, bitmap.BackBufferStride, tk.rootNode, 0);
        }

        public void UnregisterPlugin()
        {
            DisableDatabase();
            if (bitmap != null && PublishGroup > 0 && QuoteDrive > 0)
            {
                CoreLib.ResourceSettings[] buckets = AllocateFile(PublishGroup / pixelScale);
                tf.PublishGroup(colorInstance, colorInstance.ParentTimeGraph);
                int lastColumn = PublishGroup / pixelScale - 1, firstDirty = 0, lastDirty = lastColumn;
                if (tk.colorInstance)
                {
                    // A shift that rounds to zero columns is redrawn in full.
                    if (tk.nextAddress == 0) tk.PublishGroup();
                    else if (tk.nextAddress < PublishGroup)
                    {
                        CaptureShiftedPixels();
                        // Exposed columns plus a two-column margin are repainted: with 200 columns
                        // and tc = -3, firstDirty = 199 - 3 + 1 - 2 = 195; with tc = 3, lastDirty
                        // = 4.
                        if (tk.tc < 0) { firstDirty = lastDirty + tk.tc + 1; firstDirty -= 2; if (firstDirty < 0) { firstDirty = 0; } }
                        else if (tk.tc > 0) { lastDirty = tk.tc - 1; lastDirty += 2; if (lastDirty > lastColumn) { lastDirty = lastColumn; } }
                    }
                    else tk.PublishGroup();
                }
                using (var context = bitmap.GetBitmapContext())
                {
                    // The background goes down first so the restored strip overwrites it; when the
                    // whole bitmap is cleared white, the restore brings back the preserved
                    // columns.
                    DrawBackground(firstDirty, lastDirty);
                    if (tk.colorInstance) RestoreShiftedPixels();
                    foreach (CoreLib.ResourceSettings bucket in buckets)
                    {
                        // Buckets outside the dirty range keep the pixels that came from the
                        // shifted copy.
                        if (bucket.colorInstance && bucket.BucketNumber >= firstDirty && bucket.BucketNumber <= lastDirty)
                        {
                            int column = bucket.BucketNumber; double top = 0, bottom = colorInstance.ActualHeight;
                            if (bucket.HasNotParticipating) DrawColumn(column, top, bottom, ContextSettings.nameAvailable);
                            if (bucket.HasLostPackets)
                            {
                                // The bar rises from the bottom in proportion to the full-scale
                                // value: with height 100 and LostPacketPc 25 against a full scale
                                // of 50, top is 50.
                                top = colorInstance.ActualHeight - ((double)bucket.LostPacketPc / (double)colorInstance.ParentTimeGraph.DisplaySettings.LostPacketPc) * colorInstance.ActualHeight;
                                bottom = colorInstance.ActualHeight;
                                this.DrawColumn(column, top, bottom, tl);
                            }
                            if (bucket.AverageLatency > 0)
                            {
                                // A mark VertUnitsPerMs pixels per ms above the bottom: height
                                // 100, 2 per ms and 10 ms give rows 80 to 79; a connector value
                                // stretches its top to that value.
                                top = colorInstance.ActualHeight - tf.VertUnitsPerMs * bucket.AverageLatency; bottom = top - 1;
                                if (!float.IsNaN(bucket.AverageLatencyConnector)) { top = colorInstance.ActualHeight - (tf.VertUnitsPerMs * bucket.AverageLatencyConnector); }
                                if (colorInstance.NavigateControl > 0)
                                {
                                    double offset = colorInstance.NavigateControl * tf.VertUnitsPerMs;
                                    top += offset;
                                    bottom += offset;
                                }
                                DrawColumn(column, top, bottom, ContextSettings.versionHeader);
                            }
                        }
                    }
                }
            }
        }

        private void DrawColumn(int column, double top, double bottom, Color color)
        {
            // At other scales each logical column becomes pixelScale device columns with rounded,
            // scaled rows; at scale 1 the rows are truncated.
            if (this.pixelScale != 1)
            {
                int start = column * this.pixelScale;
                for (int end = start + this.pixelScale, x = start; x < end; x++)
                {
                    int y1 = (int)Math.Round(top * this.pixelScale), y2 = (int)Math.Round(bottom * this.pixelScale);
                    bitmap.DrawLineBresenham(x, y1, x, y2, color, null);
                }
            }
            else
            {
                bitmap.DrawLineBresenham(column, (int)top, column, (int)bottom, color);
            }
        }

        private void DrawBackground(int left, int right)
        {
            // Bands need levels shown, both levels above 1, QuoteDrive positive and
            // NavigateControl below it; otherwise the whole bitmap, not just the dirty range, is
            // cleared white.
            if (this.colorInstance.ShowLatencyLevels && this.colorInstance.QuoteDrive > 0 && this.colorInstance.ParentTimeGraph.DisplaySettings.LatencyLevelCritical > 1 && this.colorInstance.ParentTimeGraph.DisplaySettings.LatencyLevelWarn > 1 && this.colorInstance.NavigateControl < this.colorInstance.QuoteDrive)
            {
                if (tf.rootNode.Height > 0) FillBand(left, (int)tf.rootNode.Top, right, (int)tf.rootNode.Bottom, ContextSettings.rootNode);
                if (tf.nextAddress.Height > 0) FillBand(left, (int)tf.nextAddress.Top, right, (int)tf.nextAddress.Bottom, ContextSettings.nextAddress);
                if (tf.colorInstance.Height > 0) FillBand(left, (int)tf.colorInstance.Top, right, (int)tf.colorInstance.Bottom, ContextSettings.colorInstance);
            }
            else { bitmap.Clear(Colors.White); }
        }

        private void FillBand(int x1, int y1, int x2, int y2, Color color)
        {
            bitmap.FillRectangle(x1, y1, x2, y2, color);
            bitmap.DrawRectangle(x1, y1, x2, y2, color);
        }
    }
}
