/*
 * A WPF ContentControl that builds a grid with a wide main button and a narrow arrow button.
 * Clicking the main button raises Click and then runs Command if it can execute. Pressing the
 * arrow opens the control's ContextMenu under the main button, unless a PreviewPreview handler
 * returns false. Changes to Metadata are copied into the main button's content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxdaRex
{
    public class ProcessManager : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;
        /// <summary>
        /// Receives the ContextMenu about to open and returns whether to show it. With several
        /// subscribers, only the last handler's return value counts.
        /// </summary>
        public event BitmapDesigner PreviewPreview;
        public static DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(ProcessManager));

        /// <summary>
        /// The change callback pushes each new value into the inner main button, so Metadata acts
        /// as that button's content.
        /// </summary>
        public static DependencyProperty MetadataProperty =
            DependencyProperty.Register("Metadata", typeof(object), typeof(ProcessManager), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsRender, OnContentChanged // PropertyChangedCallback
                ));

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (ProcessManager)d;
            // mainButton is created in the constructor, which finishes before any property can be
            // set on the instance, so it is not null here.
            instance.mainButton.Content = instance.Metadata;
        }

        public ICommand Command
        {
            get
            {
                return GetValue(CommandProperty) as ICommand;
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        public object Metadata
        {
            get
            {
                return GetValue(MetadataProperty);
            }
            set
            {
                SetValue(MetadataProperty, value);
            }
        }

        private Button mainButton;
        private Button dropDownButton;

        public ProcessManager()
        {
            // Content<Grid children<Button content=Metadata>|Button>
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // The star column takes all width left after the fixed 20-pixel arrow column: at 120
            // pixels wide, the main button gets 100.
            grid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
            grid.ColumnDefinitions[1].Width = new GridLength(20, GridUnitType.Pixel);

            mainButton = new Button();
            mainButton.SetValue(Grid.ColumnProperty, 0);
            mainButton.Click += Button_Click;
            grid.Children.Add(mainButton);

            var path = new Path();
            path.Margin = new Thickness(4);
            path.VerticalAlignment = VerticalAlignment.Center;
            path.Width = 6;
            path.Fill = Brushes.Black;
            path.Stretch = Stretch.Uniform;
            path.HorizontalAlignment = HorizontalAlignment.Right;
            // A closed downward triangle through (0,0), (6,6) and (12,0). Uniform stretch at width
            // 6 scales it to about 6 by 3.
            path.Data = Geometry.Parse("F1 M 0,0L 6,6L 12,0L 0,0 Z");

            dropDownButton = new Button();
            // Handled on PreviewMouseDown, so the menu opens as soon as the mouse is pressed
            // rather than after a full click.
            dropDownButton.PreviewMouseDown += OnMenuMouseDown;
            dropDownButton.SetValue(Grid.ColumnProperty, 1);
            dropDownButton.Content = path;
            grid.Children.Add(dropDownButton);

            Content = grid;
        }

        private void OnMenuMouseDown(object sender, RoutedEventArgs e)
        {
            showPanel();
        }

        public void showPanel()
        {
            // Without a ContextMenu nothing happens, and PreviewPreview is not raised.
            if (this.ContextMenu != null)
            {
                bool show = true;
                if (PreviewPreview != null)
                {   // anyone wanting to stop the drop down? if not, show it
                    show = PreviewPreview(this.ContextMenu);
                }
                if (show)
                {
                    this.ContextMenu.Placement = PlacementMode.Bottom;
                    // The menu is anchored to the main button, so it drops from the main button's
                    // bottom edge rather than the arrow's.
                    this.ContextMenu.PlacementTarget = mainButton;
                    this.ContextMenu.IsOpen = true;
                }
            }
        }

        public void unloadPanel()
        {
            if (this.ContextMenu != null)
            {
                this.ContextMenu.IsOpen = false;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Click is raised before the command runs, and its sender is the inner button, not
            // this control.
            if (Click != null)
            {
                Click(sender, e);
            }
            if (Command != null)
            {
                if (Command.CanExecute(CommandProperty))
                {
                    Command.Execute(CommandProperty);
                }
            }
        }
    }
}
