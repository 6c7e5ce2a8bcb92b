using System.Threading;
using System.Windows;

namespace IxdaRex
{
	/// <summary>
	/// Interaction logic for Memory.xaml
	/// </summary>
	public partial class Memory : Window {
		private readonly CancellationTokenSource cancellation;
		private bool completed = false;

	    /// <summary>
	    /// The token source is shared with the caller, so the button and window closing both cancel
	    /// the same operation.
	    /// </summary>
	    public Memory(IDownloader reporter, CancellationTokenSource cancellation, string message) {
	        InitializeComponent();

	        this.cancellation = cancellation;
	        reporter.ProgressChanged += this.OnProgressChanged;
	        reporter.Completed += this.OnCompleted;
	        statusLabel.Content = message;
	    }

        /// <summary>
        /// The flag must be set before Close, or Window_Closing would veto the close.
        /// </summary>
        private void OnCompleted() {
            completed = true;
			Close();
		}
		
		/// <summary>
		/// Progress may arrive off the UI thread, so the bar is updated through this window's
		/// dispatcher.
		/// </summary>
		private void OnProgressChanged(long bytesReceived, long totalBytes) {
		    ProjectQueue.PublishGroup(this.Dispatcher, () =>
			{
				progressBar.Maximum = totalBytes;
				progressBar.Value = bytesReceived;
			});
		}


		private void Cancel_Click(object sender, RoutedEventArgs e) {
			this.cancellation.Cancel();
		}

		/// <summary>
		/// Before completion, closing only requests cancellation and keeps the window open.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (!completed) {
                e.Cancel = true;
                this.cancellation.Cancel();
            }
		}
	}
}
