/*
 * Handles clicks on list-view column headers to choose a sort column and direction, hands that
 * choice to the shared MemoryDictionary, and marks the sorted header with an arrow adorner. Each
 * SearchBookmark raised by the dictionary asks for a refresh. The refreshQueued flag merges these
 * requests so that only one QuoteBookmark waits on the dispatcher at a time. QuoteBookmark
 * reorders the rows given to PublishGroup to match the order that IncreasePlugin returns. Until
 * PublishGroup has been called, refreshes return without doing anything.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using IxdaRex.WPF;
using CoreLib;

namespace IxdaRex
{
    public partial class ServerEventArgs
    {
        private readonly MemoryDictionary tableHelper;
        /// <summary>
        /// The header that last received a sort, together with its direction. A null direction
        /// makes the code below pass a null column to ChangeNode.
        /// </summary>
        private GridViewColumnHeader lastSortedOn;
        private ListSortDirection? lastSortDirection;
        /// <summary>
        /// Holds 1 from the moment a QuoteBookmark is queued until it starts running, and 0
        /// otherwise.
        /// </summary>
        private int refreshQueued;
        private Dispatcher dispatcher;
        private ObservableCollection<HopRow> connectedData;

        public ServerEventArgs(MemoryDictionary tableHelper, Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
            this.tableHelper = tableHelper;
            this.tableHelper.SearchBookmark += new DatabaseInvoker(UncheckPane);
        }

        public void PublishGroup(ObservableCollection<HopRow> value)
        {
            connectedData = value;
        }

        public void QuoteDrive()
        {
            tableHelper.DisableDrive();
        }
        private void NavigateControl(GridViewColumnHeader headerClicked, bool pkName)
        {
                // A column with no match falls back to a default definition, so header is null
                // only if the chosen definition itself is null.
                var groupHelper = FormResolverSymbolDictionary.PublishGroup(headerClicked.Column);
                ColumnDef groupByThis = groupHelper == null
                    ? ToolboxDesignerSymbolDictionary.colorInstance
                    : groupHelper.Definition;

                ColumnDef header = groupByThis;
                if (lastSortedOn is not null && lastSortDirection.HasValue)
                {
                    // The old arrow is removed even when the same header is clicked again, so it
                    // can be redrawn with the new direction.
                    FindXmlFile(this.lastSortedOn);
                    if (tableHelper.CurrentSort != header)
                    {
                        if (FileHelperSymbolDictionary.PublishGroup(header) == null || AssemblyDictionarySymbolDictionary.PublishGroup(this.tableHelper.CurrentSort) == null)
                        {
                            // When the sort moves to a different column, this lookup may reset or
                            // change the direction by ref before the click cycling below runs.
                            NodeContextSymbolDictionary.PublishGroup(ref lastSortDirection);
                        }
                    }
                }

                // A click cycles the direction: none becomes Ascending, Ascending becomes
                // Descending, and Descending becomes whatever PublishGroup leaves by ref.
                if (pkName)
                {
                    if (!lastSortDirection.HasValue)
                    {
                        this.lastSortDirection = ListSortDirection.Ascending;
                    }
                    else if (lastSortDirection == ListSortDirection.Descending)
                    {
                        NodeContextSymbolDictionary.PublishGroup(ref lastSortDirection);
                    }
                    else
                    {
                        this.lastSortDirection = ListSortDirection.Descending;
                    }
                }

                if (header is not null)
                {
                    // With no direction set, a null column is passed and the ascending flag is
                    // false.
                    tableHelper.ChangeNode(lastSortDirection.HasValue ? header : null,
                        lastSortDirection == ListSortDirection.Ascending);

                    this.lastSortedOn = headerClicked;

                    if (lastSortDirection.HasValue)
                    {
                        AllocateFile(headerClicked, lastSortDirection.Value, PackageSetSymbolDictionary.colorInstance);
                    }
                }
            }

        private void NavigateControl()
        {
            // Only the call that atomically flips the flag from 0 to 1 queues a refresh, so any
            // number of requests before it runs produce one pass.
            if (Interlocked.CompareExchange(ref refreshQueued, 1, 0) == 0)
            {
                ProjectQueue.PublishGroup(dispatcher, QuoteBookmark, DispatcherPriority.Background);
            }
        }

        private static void AllocateFile(GridViewColumnHeader header, ListSortDirection sortDirection, ImageSource imageSource)
        {
            // GetAdornerLayer returns null when no adorner layer exists above the header, and then
            // no arrow is drawn.
            var adornerLayer = AdornerLayer.GetAdornerLayer(header);
            if (adornerLayer is not null)
            {
                // The adorner ignores hit testing so that clicks on the arrow still reach the
                // header.
                adornerLayer.Add(new ToolbarDesigner(header, sortDirection, imageSource) { IsHitTestVisible = false });
            }
        }

        private static void FindXmlFile(GridViewColumnHeader header)
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(header);
            Adorner[]? adorners = adornerLayer is null ? (Adorner[]? )null : adornerLayer.GetAdorners(header);
            if (adorners is not null)
                foreach (var adorner in adorners)
                {
                        // Only sort arrows are removed, and any other adorners on the header are
                        // left in place.
                        if (adorner is ToolbarDesigner)
                    {
                        adornerLayer.Remove(adorner);
                    }
                }
        }

        public void DisableDatabase(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader? headerClicked = ConditionTable.PublishGroup(e.OriginalSource);

                // The Padding header is the filler area past the last column and has no column to
                // sort.
                if (headerClicked is not null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                this.NavigateControl(headerClicked, true);
            }
        }


        /// <summary>
        /// Runs on the dispatcher: lets the next change queue a refresh again, then moves the rows
        /// into the summary's order.
        /// </summary>
        private void QuoteBookmark()
        {
            // The flag is cleared before the rows are read, so a change that arrives during this
            // pass queues another pass instead of being lost.
            Interlocked.Exchange(ref refreshQueued, 0);
            if (connectedData == null)
                return;
            int position = 0;
            foreach (BookmarkEventArgs item in tableHelper.IncreasePlugin())
            {
                // The search starts at position, so rows already placed are never matched again.
                // For rows [A,B,C] and order [C,A], C moves from 2 to 0 giving [C,A,B], A is
                // already at 1, and B is left after all matched rows.
                int index = connectedData.ToList().FindIndex(position, row => row.Collector == item.Collector && row.Host?.HostID == item.lo?.HostID);
                // An item with no matching row is skipped and does not advance position.
                if (index < 0)
                    continue;
                if (index != position)
                    connectedData.Move(index, position);
                position++;
            }
        }

        private void UncheckPane(object sender)
        {
            this.NavigateControl();
        }

        private class ToolbarDesigner : Adorner
        {
            /// <summary>
            /// The arrow is a 10-unit square whose left edge sits 13 units in from the header's
            /// right edge.
            /// </summary>
            private const double ArrowOffset = 13d;
            private const double arrowSize = 10d;

            private GridViewColumnHeader header;
            private ListSortDirection sortDirection;
            private ImageSource imageSource;

            public ToolbarDesigner(GridViewColumnHeader header, ListSortDirection sortDirection, ImageSource imageSource)
                : base(header)
            {
                this.header = header;
                this.sortDirection = sortDirection;
                this.imageSource = imageSource;
            }

            private Geometry CreateMinuteGeometry()
            {
                // The names are swapped: x, y1 and y2 are horizontal positions and x1 and x2 are
                // vertical. For a 100x24 header, x=87, y1=97, y2=92, x1=9 and x2=14.
                var x = header.ActualWidth - ArrowOffset;
                var y1 = x + arrowSize;
                var y2 = x + (arrowSize / 2);
                var x1 = (header.ActualHeight / 2) - 3;
                var x2 = x1 + (arrowSize / 2);

                (x1, x2) = sortDirection switch
                {
                    ListSortDirection.Ascending => (x2, x1),
                    _ => (x1, x2),
                };

                var segments = new PathSegmentCollection();
                segments.Add(new LineSegment(new Point(y1, x1), true));
                segments.Add(new LineSegment(new Point(y2, x2), true));

                // The figure is closed, and it is filled because DrawGeometry is called with a
                // null pen.
                var figure = new PathFigure(new Point(x, x1), segments, true);
                var geometry = new PathGeometry(new PathFigureCollection { figure });
                return geometry;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                base.OnRender(drawingContext);

                if (imageSource is not null)
                {
                    // The image fills the same square as the triangle, centred vertically on the
                    // header.
                    var x = (header.ActualWidth - ArrowOffset);
                    var y = (header.ActualHeight / 2) - (arrowSize / 2);
                    var rect = new Rect(x, y, arrowSize, arrowSize);
                    drawingContext.DrawImage(imageSource, rect);
                }
                else
                {
                    drawingContext.DrawGeometry(new SolidColorBrush(Colors.Gray) { Opacity = 0.5 }, null, CreateMinuteGeometry());
                }
            }
        }
    }
}
