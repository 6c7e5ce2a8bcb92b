/*
 * Shows a modal options dialog owned by the main window. When the user confirms, it turns the
 * chosen controls into a ProjectSite object, and otherwise it returns null. The button handler
 * sets DialogResult to true, which closes the window and makes ShowDialog return true.
 */
using System.Windows;
using System.Windows.Controls;
using CoreLib;
using LocalizationResources;

namespace IxdaRex
{
    /// <summary>
    /// Interaction logic for ProjectToken.xaml
    /// </summary>
    public partial class ProjectToken : Window
    {
        public ProjectToken()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        public static ProjectSite QuoteDrive(ServerProvider viewController)
        {
            ProjectToken dlg = new ProjectToken();
            dlg.Owner = IxdaRex.WPF.MainWindow.Instance;
            dlg.focusRun.Text = string.Format(LocalizationResources.Strings.ExportAsTextDialogInFocus, viewController.DisableDatabase());
            bool? result = dlg.ShowDialog();

            // Closing the window without the button gives false, and GetValueOrDefault also turns
            // a null result into false, so both mean no settings.
            if (!result.GetValueOrDefault())
            {
                return null;
            }

            // The date format is read from the selected item's Tag, not from its displayed text.
            var settings = new ProjectSite
            {
                DateFormat = ((ComboBoxItem)dlg.dateFormatComboBox.SelectedItem).Tag.ToString(),
                OnlyCurrentSampleSet = dlg.currentSampleSetRadioButton.IsChecked.GetValueOrDefault(),
                WideFormat = dlg.wideFormatRadioButton.IsChecked.GetValueOrDefault()
            };
            return settings;
        }
    }
}
