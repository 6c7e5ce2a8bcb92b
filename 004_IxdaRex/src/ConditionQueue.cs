using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace IxdaRex
{
    /// <summary>
    /// Downloads one URI to a temporary file and relays progress and completion through its events.
    /// </summary>
    public class ConditionQueue : IDownloader {
        private readonly Uri address;

        public ConditionQueue(Uri address) {
            this.address = address;
        }

        public Uri Uri => address;

        public event DialogResolver ProgressChanged;

        public event VoidHandler Completed;

        /// <summary>
        /// Returns the saved file. Download exceptions propagate to the caller.
        /// </summary>
        public async Task<FileInfo> DownloadAsync(string name)
        {
            FileInfo downloadedFile;
            WebClient client = new WebClient();
            try
            {
                // Handlers are attached before the download starts, so no progress report is
                // missed.
                client.DownloadFileCompleted += this.OnDownloadFileCompleted;
                client.DownloadProgressChanged += this.OnDownloadProgressChanged;
                string tempPath = Path.ChangeExtension(Path.GetTempFileName(), "." + MemoryConverter.PublishGroup(40671));
                await client.DownloadFileTaskAsync(this.Uri, tempPath);
                downloadedFile = new FileInfo(tempPath);
            }
            finally
            {
                client = null;
            }
            return downloadedFile;
        }

        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Copying the delegate first avoids a race with an unsubscribe between the null check
            // and the call.
            VoidHandler handler = this.Completed;

            if (handler == null)
                return;

            handler();
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DialogResolver handler = this.ProgressChanged;

            if (handler == null)
                return;

            // TotalBytesToReceive is -1 when the server sends no length.
            handler(e.BytesReceived, e.TotalBytesToReceive);
        }
    }
}
