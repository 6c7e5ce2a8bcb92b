/*
 * A WPF user control for one migration group: a caption, a should-migrate flag gated by a
 * can-migrate flag, and three observable lists of messages (available, informational and
 * unavailable) that callers fill through the Add methods. ShouldMigrate reads true only when both
 * flags are true, and turning CanMigrate off also stores false in ShouldMigrate. Message links are
 * opened through the shell when a hyperlink raises its navigation request.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using UserControl = System.Windows.Controls.UserControl;

namespace IxdaRex
{
    /// <summary>
    /// Interaction logic for MigrationMessageList.xaml
    /// </summary>
    public partial class GroupType : UserControl
    {
        public GroupType()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty MigrationCaptionProperty = DependencyProperty.Register("MigrationCaption",
            typeof(string), typeof(GroupType), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to true, so a new group is set to migrate until told otherwise.
        /// </summary>
        public static readonly DependencyProperty ShouldMigrateProperty = DependencyProperty.Register("ShouldMigrate",
            typeof(bool), typeof(GroupType), new UIPropertyMetadata(true));

        public static readonly DependencyProperty CanMigrateProperty = DependencyProperty.Register("CanMigrate",
            typeof(bool), typeof(GroupType), new UIPropertyMetadata(true));

        /// <summary>
        /// Caption to display next to the migration completion status
        /// </summary>
        public string MigrationCaption
        {
            get => (string)GetValue(MigrationCaptionProperty);
            set => SetValue(MigrationCaptionProperty, value);
        }

        public bool ShouldMigrate
        {
            // The AND with CanMigrate applies only to code that reads this CLR property; WPF
            // bindings read the dependency property directly and see the stored value alone.
            get => (bool)GetValue(ShouldMigrateProperty) && (bool)GetValue(CanMigrateProperty);
            set => SetValue(ShouldMigrateProperty, value);
        }

        public bool CanMigrate
        {
            get => (bool)GetValue(CanMigrateProperty);
            set
            {
                // Clearing ShouldMigrate here means that setting CanMigrate back to true does not
                // restore an earlier true; ShouldMigrate stays false until it is set again. A
                // binding that writes CanMigrateProperty skips this setter and so skips the
                // clearing.
                SetValue(CanMigrateProperty, value);
                if (!value)
                {
                    SetValue(ShouldMigrateProperty, false);
                }
            }
        }

        /// <summary>
        /// The lists are readonly and have no setters, so bound views keep the same instances and
        /// are notified as messages are added.
        /// </summary>
        private readonly ObservableCollection<MigrationMessage> _availableItems = new ObservableCollection<MigrationMessage>();
        public ObservableCollection<MigrationMessage> MigrationItemsAvailable => _availableItems;

        private readonly ObservableCollection<MigrationMessage> _infoItems = new ObservableCollection<MigrationMessage>();
        public ObservableCollection<MigrationMessage> MigrationItemsInformational => _infoItems;

        private readonly ObservableCollection<MigrationMessage> _unavailableItems = new ObservableCollection<MigrationMessage>();
        public ObservableCollection<MigrationMessage> MigrationItemsUnavailable => _unavailableItems;

        public class MigrationMessage
        {
            public string Message { get; set; }
            public string Link { get; set; }
            /// <summary>
            /// True for any non-null, non-empty Link; a null Link leaves the message as plain text.
            /// </summary>
            public bool HasLink => !string.IsNullOrEmpty(Link);
        }

        public void AddAvailable(string message, string link = null)
        {
            // Link defaults to null, so a message added without one has HasLink false.
            MigrationItemsAvailable.Add(new MigrationMessage { Message = message, Link = link });
        }

        public void AddUnavailable(string message, string link = null)
        {
            MigrationItemsUnavailable.Add(new MigrationMessage { Message = message, Link = link });
        }

        public void AddInfo(string message, string link = null)
        {
            MigrationItemsInformational.Add(new MigrationMessage { Message = message, Link = link });
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            var psi = new ProcessStartInfo(OptionsDesigner.PublishGroup("http://{0}", e.Uri.OriginalString)) { UseShellExecute = true };
            Process.Start(psi);
            // Marking the event handled stops WPF from handling the same navigation request again.
            e.Handled = true;
        }
    }
}
