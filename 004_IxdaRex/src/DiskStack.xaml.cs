using System;
using System.Globalization;
using System.Windows;
using Seldevel.Model;

namespace IxdaRex
{
    /// <summary>
    /// The comment dialog of a time graph: the comment's time and its text.
    /// </summary>
    public partial class DiskStack : Window
    {
        /// <summary>
        /// The time the comment is made for, as edited.
        /// </summary>
        public DateTime colorInstance;

        public DiskStack(DateTime time)
        {
            InitializeComponent();
            colorInstance = time;
            this.time.Text = time.ToString(CultureInfo.CurrentCulture);
        }

        public DiskStack(IComment comment)
            : this(comment.Date)
        {
            mz.Text = comment.Contents;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (!DateTime.TryParse(time.Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out colorInstance))
            {
                time.Focus();
                return;
            }
            DialogResult = true;
        }
    }
}
