/*
 * Posts a feedback report as multipart form data over HTTP and returns the response body text.
 * SendFeedbackAsync puts each of these into its own form part: the subject, the body, the
 * platform, the app description, a combined contact/tags/details block and each attachment. It
 * then adds two request headers and throws HttpRequestException on a non-success status.
 * PageManager only holds one attachment's bytes and its part and file names.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace CoreLib
{
    public class MethodList
    {
        public static async Task<string> SendFeedbackAsync(ConditionEditor appInfo,
            string contact,
            string subject,
            string subjectDetail,
            string body,
            string details,
            string[] tags,
            PageManager[] attachments,
            CancellationToken cancellationToken)
        {
            // Null tags or attachments become empty arrays, so the later string.Join and foreach
            // need no null checks.
            if (tags == null)
                tags = new string[0];
            if (attachments == null)
                attachments = new PageManager[0];

            // Client and content are disposed when control leaves this block, after the response
            // body has been read.
            using (var client = new HttpClient())
            using (var content = new MultipartFormDataContent())
            {
                content.Add(new StringContent(string.Format(ViewTree.PublishGroup(149569), subject, subjectDetail), Encoding.UTF8, ViewTree.PublishGroup(98147)), ViewTree.PublishGroup(149588));
                content.Add(new StringContent(body, Encoding.UTF8, ViewTree.PublishGroup(98147)), ViewTree.PublishGroup(149605));
                content.Add(new StringContent(appInfo.Platform, Encoding.UTF8, ViewTree.PublishGroup(98147)), ViewTree.PublishGroup(43));
                content.Add(new StringContent(appInfo.ToString(), Encoding.UTF8, ViewTree.PublishGroup(98147)), ViewTree.PublishGroup(99483));

                // Joins three entries: a labelled contact, the tags joined by their own separator,
                // and labelled details. With no tags, the middle entry is an empty string.
                var text = string.Join(ViewTree.PublishGroup(66697), new[]
                {
                    ViewTree.PublishGroup(149620) + contact,
                    string.Join(ViewTree.PublishGroup(346), tags),
                    ViewTree.PublishGroup(149643) + details
                });
                content.Add(new StringContent(text, Encoding.UTF8, ViewTree.PublishGroup(98147)), ViewTree.PublishGroup(149674));

                // Each attachment becomes a ByteArrayContent part named by Name, with FileName as
                // its file name.
                foreach (var attachment in attachments)
                    content.Add(new ByteArrayContent(attachment.Content), attachment.Name, attachment.FileName);

                content.Headers.ContentType.CharSet = ViewTree.PublishGroup(149683);

                var request = new HttpRequestMessage(HttpMethod.Post, ViewTree.PublishGroup(149694));
                request.Content = content;
                // The header value is a looked-up prefix followed by the Base64 of a looked-up
                // string's ASCII bytes.
                request.Headers.Add(ViewTree.PublishGroup(149771), ViewTree.PublishGroup(149798) + Convert.ToBase64String(Encoding.ASCII.GetBytes(ViewTree.PublishGroup(149811))));
                request.Headers.Add(ViewTree.PublishGroup(149860), appInfo.Platform + " " + appInfo.ToString());

                // The token only cancels the send, because the body read below takes none; the
                // body is read before the status is checked.
                var response = await client.SendAsync(request, cancellationToken);
                var result = await response.Content.ReadAsStringAsync();

                // On failure the body that was read is dropped, and the exception message carries
                // the status code and reason phrase.
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException(ViewTree.PublishGroup(149881) + response.StatusCode + ViewTree.PublishGroup(217) + response.ReasonPhrase);

                return result;
            }
        }

        public class PageManager
        {
            /// <summary>
            /// Content: ByteArrayContent.Content
            /// Name: ByteArrayContent.Headers.ContentDisposition.Name
            /// FileName: ByteArrayContent.Headers.ContentDisposition.FileName
            /// </summary>
            /// <param name="content"></param>
            /// <param name="name"></param>
            /// <param name="fileName"></param>
            public PageManager(byte[] content,
                string name,
                string fileName)
            {
                Content = content;
                Name = name;
                FileName = fileName;
            }

            public byte[] Content { get; private set; }
            public string Name { get; private set; }
            public string FileName { get; private set; }
        }
    }
}
