/*
 * A WPF message bubble with an optional pointer shape. The pointer and the border share one
 * background brush, which falls back to `DefaultColor`. When a title is given, it appears as a
 * larger bold first line above the text; otherwise the whole text is bold.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using CoreLib;

namespace IxdaRex
{
    /// <summary>
    /// Interaction logic for ViewToken.xaml
    /// </summary>
    public partial class ViewToken : UserControl
    {
        /// <summary>
        /// These shared brushes are built once from hex colour strings at alpha 1 and are available
        /// for callers to pass as `bg`.
        /// </summary>
        public static Brush DefaultColor = FunctionProvider.DeleteVector("#1093e5", 1f).PublishGroup();
        public static Brush HelperColor = FunctionProvider.DeleteVector("#855fc4", 1f).PublishGroup();
        public static Brush WarningColor = FunctionProvider.DeleteVector("#c42ea5", 1f).PublishGroup();
        
        public bool ShowPointer
        {
            get => Poiner.Visibility == Visibility.Visible;
            // Hiding uses `Collapsed`, so the pointer also gives up its layout space.
            set => Poiner.Visibility = !value ? Visibility.Collapsed : Visibility.Visible;
        }

        public ViewToken(string text = "", string title = "", Brush bg = null, bool hideArrow = false)
        {
            InitializeComponent();
            // Clears any text from the XAML, so only the runs added below are shown.
            Msg.Text = "";
            if (!string.IsNullOrEmpty(title))
            {
                // The trailing newline starts the message text on its own line under the title.
                // The title is 1.2 times the message font size, for example 14.4 when the font
                // size is 12.
                Msg.Inlines.Add(new Run($"{title}{System.Environment.NewLine}")
                {
                    FontWeight = FontWeights.Bold, FontSize = Msg.FontSize * 1.2
                });
            }
            else
            {
                Msg.FontWeight = FontWeights.Bold;
            }

            Msg.Inlines.Add(new Run(text));
            // A null `bg` uses `DefaultColor`, so both shapes are always filled.
            bg = bg != null ? bg : DefaultColor;

            Poiner.Fill = bg;
            Border.Background = bg;

            // This matches setting `ShowPointer` to the opposite of `hideArrow`.
            Poiner.Visibility = hideArrow ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
