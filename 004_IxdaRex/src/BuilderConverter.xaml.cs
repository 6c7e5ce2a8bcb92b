using System;
using System.Windows.Controls;
using System.Windows.Input;
using IxdaRex.WPF;

namespace IxdaRex
{
    /// <summary>
    /// The target box of the trace and summary windows: a text box for the target, whose
    /// drop-down lists the target history to pick from.
    /// </summary>
    public partial class BuilderConverter : UserControl
    {
        /// <summary>
        /// Raised with the typed target when Enter is pressed in the box.
        /// </summary>
        public event Action<string> TargetEntered;

        public BuilderConverter()
        {
            InitializeComponent();
            history.Target.ItemsSource = MainWindow.Instance?.TargetHistoryItemList;
            history.TargetHistoryItemSelectRequest += network =>
            {
                jx.Text = network.Name;
                jv.IsDropDownOpen = false;
                jx.Focus();
            };
            history.TargetHistoryItemRemoveRequest += network => MainWindow.Instance.TargetHistoryItemList.QuoteDrive(network);
        }

        private void jx_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                TargetEntered?.Invoke(jx.Text);
        }
    }
}
