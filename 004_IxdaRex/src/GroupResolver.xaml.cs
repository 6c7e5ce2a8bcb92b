/*
 * A WPF window that takes a database file path and a number, then shuts this application down and
 * starts GroupResolver.exe with both as command-line arguments.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Microsoft.Win32;

namespace IxdaRex {
    /// <summary>
    /// Interaction logic for GroupResolver.xaml
    /// </summary>
    public partial class GroupResolver : Window {

        public GroupResolver() {
            InitializeComponent();
        }

        private void DbBrowse_OnClick(object sender, RoutedEventArgs e) {
            var dialog = new OpenFileDialog { ShowReadOnly = true, ReadOnlyChecked = true, Filter = Properties.Resources.UI_TRACESET_FILTER};

            if (dialog.ShowDialog() == true)
                DbPath.Text = dialog.FileName;
        }

        private void StartButton_OnClick(object sender, RoutedEventArgs e) {
            // Non-numeric text leaves next at 0, so "-n 0" is passed.
            int.TryParse(AddressField.Text, out var next);
            string db = DbPath.Text;
            Close();
            Application.Current.Shutdown();
            // Quotes keep a path containing spaces as one argument.
            var args = String.Format("-d \"{0}\" -n {1}", db, next);
            Process.Start("GroupResolver.exe", args);
        }
    }
}
