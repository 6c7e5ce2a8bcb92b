/*
 * Builds a modal choice dialog at run time. The constructor writes a bold message into MainGrid,
 * then one control per option string. Options are either stacked in rows (vertical) or placed side
 * by side in columns (horizontal), as radio buttons, buttons, single-choice check boxes or a combo
 * box. The private helper classes hold the shared state (options, kind, default index, owning
 * window) and serve as event handlers. Each handler writes the chosen option's position in the
 * list as passed in into SelectedIndex. Option buttons end the dialog themselves; every other kind
 * gets an OK button that sets DialogResult to true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace IxdaRex
{
    /// <summary>
    /// Interaction logic for AddinEventArgs.xaml
    /// </summary>
    public partial class AddinEventArgs : Window
    {
        /// <summary>
        /// Selects which control each option becomes; DropDown puts every option into one ComboBox
        /// instead of one control per option.
        /// </summary>
        public enum NetworkStream { RadioButtons, Buttons, CheckBoxes, DropDown }

        /// <summary>
        /// Index of the chosen option in the options list as passed in, before any reversal. It is
        /// -1 only until the constructor sets it to defaultIndex; after that the option handlers
        /// update it.
        /// </summary>
        public int SelectedIndex;

        /// <summary>
        /// defaultIndex is compared against each option's index, so a value outside 0..Count-1
        /// pre-selects no control while SelectedIndex still reports that value.
        /// </summary>
        public AddinEventArgs(string title, string message, List<string> options,
            NetworkStream kind, Orientation orientation = Orientation.Horizontal, int defaultIndex = 0)
        {
            this.SelectedIndex = -1;
            // The state object keeps a reference to the caller's options list, not a copy, so the
            // in-place List.Reverse calls below leave the caller's list reversed as well.
            var serializer = new XmlFileSerializer();
            serializer.kind = kind;
            serializer.defaultIndex = defaultIndex;
            serializer.options = options;
            serializer.dialog = this;
            // BookmarkTable adds the per-option controls; its index field is a running counter
            // that the combo box helpers also use.
            var table = new BookmarkTable();
            table.state = serializer;

            // InitializeComponent creates the XAML-named elements such as MainGrid, so it must run
            // before any layout code below.
            InitializeComponent();
            Title = title;
            // Counting starts at the last option because the list is reversed before controls are
            // added; the counter then walks down, so each control still gets its original index.
            table.index = table.state.options.Count - 1;
            this.SelectedIndex = table.state.defaultIndex;
            if (orientation == Orientation.Vertical)
            {
                // Vertical layout has one column: row 0 holds the message and rows 1..Count hold
                // the options, with one row added per option.
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition());
                MainGrid.RowDefinitions.Add(new RowDefinition());
                var netAdaptPropDescriptionLabel = new Label { Content = new TextBlock { TextWrapping = TextWrapping.Wrap, Text = message } };
                netAdaptPropDescriptionLabel.FontSize += 5;
                netAdaptPropDescriptionLabel.FontWeight = FontWeights.Bold;
                netAdaptPropDescriptionLabel.MinHeight = 30;
                Grid.SetRow(netAdaptPropDescriptionLabel, 0);
                Grid.SetColumn(netAdaptPropDescriptionLabel, 0);
                MainGrid.Children.Add(netAdaptPropDescriptionLabel);

                if (table.state.kind != NetworkStream.DropDown)
                {
                    // Trace with options a,b,c: the list becomes c,b,a and the counter runs 2,1,0.
                    // So c gets Tag 2 in row 3-2=1 and a gets Tag 0 in row 3. The last option is
                    // drawn on top, but each Tag matches its original position.
                    table.state.options.Reverse();
                    table.state.options.ForEach(table.AddVerticalOption);
                }
                else
                {
                    // The combo box gets its items in original order with the counter reset to 0.
                    // That makes ComboBox.SelectedIndex equal the original option index, so the
                    // handler copies it directly.
                    var client = new ClientInfo();
                    client.table = table;
                    client.comboBox = new ComboBox();
                    client.comboBox.MaxWidth = 200;
                    client.comboBox.SelectionChanged += client.table.state.OnVerticalSelectionChanged;
                    client.table.index = 0;
                    client.table.state.options.ForEach(client.AddItem);
                    MainGrid.RowDefinitions.Add(new RowDefinition { MinHeight = 20, MaxHeight = 30 });
                    Grid.SetRow(client.comboBox, 1);
                    Grid.SetColumn(client.comboBox, 0);
                    MainGrid.Children.Add(client.comboBox);
                }

                // Buttons mode needs no OK button because each option button closes the dialog
                // itself.
                if (table.state.kind != NetworkStream.Buttons)
                {
                    MinHeight = 100;
                    MainGrid.RowDefinitions.Add(new RowDefinition { MinHeight = 20 });

                    var btn = new Button();
                    btn.IsDefault = true; btn.Width = 100;
                    btn.Content = "OK";
                    btn.Margin = new Thickness { Left = 10, Right = 10, Top = 10, Bottom = 10 };
                    btn.Click += table.state.OnVerticalOkClick;

                    Grid.SetColumn(btn, 0);
                    Grid.SetColumnSpan(btn, 2);
                    // Puts the OK button in the row after the last option row, Count+1.
                    Grid.SetRow(btn, table.state.options.Count + 1);
                    MainGrid.Children.Add(btn);
                }
            }
            else
            {
                // Horizontal layout: row 0 holds the message spanning the option columns, row 1
                // the options or the combo box, and row 2 the OK button.
                table.index = table.state.options.Count - 1;
                MinHeight = 100;
                MainGrid.RowDefinitions.Add(new RowDefinition());
                var credentialsLabel = new Label { Content = new TextBlock { TextWrapping = TextWrapping.Wrap, Text = message } };
                credentialsLabel.FontSize += 5;
                credentialsLabel.FontWeight = FontWeights.Bold;
                credentialsLabel.MinHeight = 30;
                credentialsLabel.Margin = new Thickness(10);
                Grid.SetRow(credentialsLabel, 0);
                Grid.SetColumn(credentialsLabel, 0);
                // Spanning Count columns stretches the message over every option column added
                // below; ColumnSpan must be at least 1, so this needs a non-empty options list.
                Grid.SetColumnSpan(credentialsLabel, table.state.options.Count);
                MainGrid.Children.Add(credentialsLabel);

                if (table.state.kind != NetworkStream.DropDown)
                {
                    MainGrid.RowDefinitions.Add(new RowDefinition { MinHeight = 25 });
                    // Columns are added before the reversal; only the count matters here, one
                    // column per option.
                    table.state.options.ForEach(table.state.AddColumn);
                    table.state.options.Reverse();
                    // With a,b,c reversed to c,b,a and the counter running 2,1,0, c lands in
                    // column 3-1-2=0 and a in column 2. Options thus read last to first from left
                    // to right, each tagged with its original index.
                    table.state.options.ForEach(table.AddHorizontalOption);
                }
                else
                {
                    var context = new ContextConverter();
                    context.table = table;
                    context.comboBox = new ComboBox();
                    context.comboBox.MaxWidth = 200;
                    context.comboBox.SelectionChanged += context.table.state.OnHorizontalSelectionChanged;
                    context.table.index = 0;
                    context.table.state.options.ForEach(context.AddItem);
                    MainGrid.RowDefinitions.Add(new RowDefinition { MinHeight = 20, MaxHeight = 30 });
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    Grid.SetRow(context.comboBox, 1);
                    Grid.SetColumn(context.comboBox, 0);
                    Grid.SetColumnSpan(context.comboBox, 2);
                    MainGrid.Children.Add(context.comboBox);
                }

                if (table.state.kind != NetworkStream.Buttons)
                {
                    MainGrid.RowDefinitions.Add(new RowDefinition { MinHeight = 20 });

                    var btn = new Button();
                    btn.IsDefault = true; btn.Width = 100;
                    btn.Content = "OK";
                    btn.Margin = new Thickness { Left = 10, Right = 10, Top = 10, Bottom = 10 };
                    btn.Click += table.state.OnHorizontalOkClick;

                    // Centres the two-column OK button under the options: with 4 options it starts
                    // at column 1 and covers columns 1 and 2. With fewer than 2 options the start
                    // column would be -1, which Grid does not accept.
                    Grid.SetColumn(btn, table.state.options.Count / 2 - 1);
                    Grid.SetColumnSpan(btn, 2);
                    Grid.SetRow(btn, 2);
                    MainGrid.Children.Add(btn);
                }
            }
        }

        /// <summary>
        /// Exposes MainGrid's grid-line display to callers.
        /// </summary>
        public bool ShowGridLines
        {
            get { return MainGrid.ShowGridLines; }
            set { MainGrid.ShowGridLines = value; }
        }

        /// <summary>
        /// Shared state for one dialog plus the handlers the option controls call. The Vertical and
        /// Horizontal handler pairs have the same effect, each copying the chosen index into
        /// dialog.SelectedIndex.
        /// </summary>
        private sealed class XmlFileSerializer
        {
            public AddinEventArgs dialog;
            public NetworkStream kind;
            public int defaultIndex;
            public List<string> options;

            internal void OnVerticalRadioChecked(object sender, RoutedEventArgs e)
            {
                // Tag holds the control's original option index as a boxed int, which
                // Convert.ToInt32 turns back into an int.
                dialog.SelectedIndex = Convert.ToInt32(((RadioButton)sender).Tag);
            }
            internal void OnVerticalButtonClick(object sender, RoutedEventArgs e)
            {
                dialog.SelectedIndex = Convert.ToInt32(((Button)sender).Tag);
                // Setting DialogResult is only valid on a window opened with ShowDialog, and it
                // makes ShowDialog return true.
                dialog.DialogResult = true;
                dialog.Close();
            }
            internal void OnVerticalSelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                dialog.SelectedIndex = ((ComboBox)sender).SelectedIndex;
            }
            internal void OnVerticalOkClick(object sender, RoutedEventArgs e)
            {
                // Only sets DialogResult, which on a ShowDialog window closes it; SelectedIndex
                // already holds the last choice, or the default if nothing was touched.
                dialog.DialogResult = true;
            }
            /// <summary>
            /// The option text is ignored; taking a string lets this be passed to List.ForEach to
            /// add one column per option.
            /// </summary>
            internal void AddColumn(string option)
            {
                dialog.MainGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            internal void OnHorizontalRadioChecked(object sender, RoutedEventArgs e)
            {
                dialog.SelectedIndex = Convert.ToInt32(((RadioButton)sender).Tag);
            }
            internal void OnHorizontalButtonClick(object sender, RoutedEventArgs e)
            {
                dialog.SelectedIndex = Convert.ToInt32(((Button)sender).Tag);
                dialog.DialogResult = true;
                dialog.Close();
            }
            internal void OnHorizontalSelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                dialog.SelectedIndex = ((ComboBox)sender).SelectedIndex;
            }
            internal void OnHorizontalOkClick(object sender, RoutedEventArgs e)
            {
                dialog.DialogResult = true;
            }
        }

        /// <summary>
        /// Builds one control per option. index is the running option index; it counts down here
        /// and up in the combo box helpers, so the constructor sets it before each ForEach pass.
        /// </summary>
        private sealed class BookmarkTable
        {
            public int index;
            public XmlFileSerializer state;

            internal void AddVerticalOption(string option)
            {
                // Each vertical option gets its own row, so rows 1..Count exist for the options.
                state.dialog.MainGrid.RowDefinitions.Add(new RowDefinition { MinHeight = 25 });
                Control obj = null;
                if (state.kind == NetworkStream.RadioButtons)
                {
                    // Only the option whose index equals defaultIndex starts checked. The Checked
                    // handler is attached after the initializer, so this initial state calls no
                    // handler.
                    var textBlock = new RadioButton { Content = new TextBlock { TextWrapping = TextWrapping.Wrap, Text = option }, IsChecked = this.index == state.defaultIndex };
                    textBlock.Checked += state.OnVerticalRadioChecked;
                    textBlock.Unchecked += delegate { };
                    textBlock.Tag = this.index;
                    textBlock.Margin = new Thickness { Left = 10, Right = 10, Top = 10, Bottom = 10 };
                    obj = textBlock;
                }
                if (state.kind == NetworkStream.Buttons)
                {
                    // IsDefault lets Enter trigger the default option's button.
                    var button = new Button { Content = new TextBlock { TextWrapping = TextWrapping.Wrap, Text = option }, IsDefault = this.index == state.defaultIndex };
                    button.Click += state.OnVerticalButtonClick;
                    button.Tag = this.index;
                    button.Margin = new Thickness { Left = 10, Right = 10, Top = 10, Bottom = 10 };
                    obj = button;
                }
                if (state.kind == NetworkStream.CheckBoxes)
                {
                    // Each check box gets its own helper holding a reference to it, so its Checked
                    // handler knows which box to leave checked.
                    var designer = new TextFileDesigner();
                    designer.table = this;
                    designer.checkBox = new CheckBox
                    {
                        Content = new TextBlock {TextWrapping = TextWrapping.Wrap, Text = option},
                        IsChecked = this.index == state.defaultIndex
                    };
                    designer.checkBox.Checked += designer.OnChecked;
                    designer.checkBox.Tag = this.index;
                    designer.checkBox.Margin = new Thickness { Left = 10, Right = 10, Top = 10, Bottom = 10 };
                    obj = designer.checkBox;
                }
                // One of the kind branches above has set obj; DropDown never gets here because the
                // constructor sends it to the combo box helpers.
                obj.MinHeight = 25;
                // Row = Count - index puts index Count-1 in row 1 and index 0 in row Count, just
                // below the message row.
                Grid.SetRow(obj, state.options.Count - this.index);
                Grid.SetColumn(obj, 0);
                state.dialog.MainGrid.Children.Add(obj);
                // Counting down matches the reversed list, keeping each Tag equal to the option's
                // original position.
                this.index--;
            }
            /// <summary>
            /// Unlike the vertical path, this adds no rows: all options share row 1, created by the
            /// constructor, and their columns come from AddColumn.
            /// </summary>
            internal void AddHorizontalOption(string option)
            {
                Control obj = null;
                if (state.kind == NetworkStream.RadioButtons)
                {
                    var textBlock = new RadioButton { Content = new TextBlock { TextWrapping = TextWrapping.Wrap, Text = option }, IsChecked = this.index == state.defaultIndex };
                    textBlock.Checked += state.OnHorizontalRadioChecked;
                    textBlock.Tag = this.index;
                    textBlock.Margin = new Thickness { Left = 10, Right = 10, Top = 10, Bottom = 10 };
                    obj = textBlock;
                }
                if (state.kind == NetworkStream.Buttons)
                {
                    var button = new Button { Content = new TextBlock { TextWrapping = TextWrapping.Wrap, Text = option }, IsDefault = this.index == state.defaultIndex };
                    button.Click += state.OnHorizontalButtonClick;
                    button.Tag = this.index;
                    button.Margin = new Thickness { Left = 10, Right = 10, Top = 10, Bottom = 10 };
                    obj = button;
                }
                if (state.kind == NetworkStream.CheckBoxes)
                {
                    var tree = new WindowTree();
                    tree.table = this;
                    tree.checkBox = new CheckBox
                    {
                        Content = new TextBlock {TextWrapping = TextWrapping.Wrap, Text = option},
                        IsChecked = this.index == state.defaultIndex
                    };
                    tree.checkBox.Checked += tree.OnChecked;
                    tree.checkBox.Tag = this.index;
                    tree.checkBox.Margin = new Thickness { Left = 10, Right = 10, Top = 10, Bottom = 10 };
                    obj = tree.checkBox;
                }
                obj.MinHeight = 25;
                Grid.SetRow(obj, 1);
                Grid.SetColumn(obj, state.options.Count - 1 - this.index);
                state.dialog.MainGrid.Children.Add(obj);
                this.index--;
            }
        }

        /// <summary>
        /// Gives check boxes single-choice behaviour: checking one unchecks every other CheckBox in
        /// MainGrid and records the checked box's index.
        /// </summary>
        private sealed class TextFileDesigner
        {
            public CheckBox checkBox;
            public BookmarkTable table;

            internal void OnChecked(object sender, RoutedEventArgs e)
            {
                foreach (var obj in table.state.dialog.MainGrid.Children)
                {
                    // Only children whose exact type is CheckBox are touched.
                    if (obj.GetType() != typeof(CheckBox))
                        continue;

                    var checkBox = (CheckBox)obj;
                    if (checkBox != this.checkBox)
                        checkBox.IsChecked = false;
                }
                // Nothing handles Unchecked, so clearing the checked box leaves SelectedIndex at
                // that box's index.
                table.state.dialog.SelectedIndex = Convert.ToInt32(((CheckBox)sender).Tag);
            }
        }

        /// <summary>
        /// Fills the vertical combo box. Items go in original order while table.index counts up
        /// from 0, so the item at defaultIndex starts selected.
        /// </summary>
        private sealed class ClientInfo
        {
            public ComboBox comboBox;
            public BookmarkTable table;

            internal void AddItem(string option)
            {
                var item = new ComboBoxItem
                {
                    Content = new TextBlock { TextWrapping = TextWrapping.Wrap, Text = option },
                    IsSelected = table.index == table.state.defaultIndex
                };
                this.comboBox.Items.Add(item);
                table.index++;
            }
        }

        /// <summary>
        /// Same single-choice rule as TextFileDesigner, used by the horizontal check boxes.
        /// </summary>
        private sealed class WindowTree
        {
            public CheckBox checkBox;
            public BookmarkTable table;

            internal void OnChecked(object sender, RoutedEventArgs e)
            {
                foreach (var obj in table.state.dialog.MainGrid.Children)
                {
                    if (obj.GetType() != typeof(CheckBox))
                        continue;

                    var checkBox = (CheckBox)obj;
                    if (checkBox != this.checkBox)
                        checkBox.IsChecked = false;
                }
                table.state.dialog.SelectedIndex = Convert.ToInt32(((CheckBox)sender).Tag);
            }
        }

        /// <summary>
        /// Same as ClientInfo, for the horizontal combo box.
        /// </summary>
        private sealed class ContextConverter
        {
            public ComboBox comboBox;
            public BookmarkTable table;

            internal void AddItem(string option)
            {
                var item = new ComboBoxItem { Content = new TextBlock { TextWrapping = TextWrapping.Wrap, Text = option }, IsSelected = table.index == table.state.defaultIndex };
                this.comboBox.Items.Add(item);
                table.index++;
            }
        }
    }
}
