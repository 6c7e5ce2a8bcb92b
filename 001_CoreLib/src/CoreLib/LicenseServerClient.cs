/*
 * Sends form-encoded POST requests to a license server and exposes them through the DriveType
 * interface. The target address is ConfigEventArgs.nameAvailable unless StubTree.BackdoorEnabled
 * is set and StubTree.PublishGroup holds a string under the looked-up key, in which case that
 * string replaces it. PostFormAsync is the core call, and RequestAsync builds a dictionary and
 * goes through it. PostValueAsync posts on its own with a shorter timeout and hands back the
 * unread response task.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace CoreLib
{
    public class LicenseServerClient : DriveType
    {
        /// <summary>
        /// When false, PostFormAsync, and so RequestAsync, throws LicenseServerException before any
        /// network call; PostValueAsync does not read this field.
        /// </summary>
        public bool enabled = true;

        public async Task<string> PostFormAsync(Dictionary<string, string> values)
        {
            if (!this.enabled)
                throw new LicenseServerException(new Exception(ViewTree.PublishGroup(147604)));
            string str = ConfigEventArgs.nameAvailable;
            if (StubTree.BackdoorEnabled && StubTree.PublishGroup.Value<string>(ViewTree.PublishGroup(60304)) != null)
                str = StubTree.PublishGroup.Value<string>(ViewTree.PublishGroup(60304));
            HttpClient httpClient = new HttpClient();
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            cancellationTokenSource.CancelAfter(TimeSpan.FromMilliseconds(10000.0));
            // The request is cancelled after 10 seconds; EnsureSuccessStatusCode throws on a
            // non-success status, so a body is only read and returned for successful responses.
            HttpResponseMessage httpResponseMessage = (await httpClient.PostAsync(str, new FormUrlEncodedContent(values), cancellationTokenSource.Token).ConfigureAwait(false)).EnsureSuccessStatusCode();
            return await httpResponseMessage.Content.ReadAsStringAsync();
        }

        public Task PostValueAsync(string value)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary[ViewTree.PublishGroup(60273)] = ViewTree.PublishGroup(60276);
            dictionary[ViewTree.PublishGroup(60285)] = value;
            HttpClient httpClient = new HttpClient();
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            // Two-second timeout; the returned task is neither awaited nor status-checked here, so
            // it completes with the response whatever its status code.
            cancellationTokenSource.CancelAfter(TimeSpan.FromMilliseconds(2000.0));
            string str = ConfigEventArgs.nameAvailable;
            if (StubTree.BackdoorEnabled)
            {
                if (StubTree.PublishGroup.Value<string>(ViewTree.PublishGroup(60304)) != null)
                    str = StubTree.PublishGroup.Value<string>(ViewTree.PublishGroup(60304));
            }
            return httpClient.PostAsync(str, new FormUrlEncodedContent(dictionary), cancellationTokenSource.Token);
        }

        public Task<string> RequestAsync(string value, bool includeFlag)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // includeFlag only decides whether the fixed first field is added; the value field is
            // set in both cases.
            if (includeFlag)
                dictionary[ViewTree.PublishGroup(60273)] = ViewTree.PublishGroup(60276);
            dictionary[ViewTree.PublishGroup(60285)] = value;
            return this.PostFormAsync(dictionary);
        }

        /// <summary>
        /// Each DriveType member maps one-to-one onto a public method above.
        /// </summary>
        Task<string> DriveType.PublishGroup(Dictionary<string, string> colorInstance) => PostFormAsync(colorInstance);
        Task<string> DriveType.QuoteDrive(string colorInstance, bool nextAddress) => RequestAsync(colorInstance, nextAddress);
        Task DriveType.NavigateControl(string colorInstance) => PostValueAsync(colorInstance);
    }
}
