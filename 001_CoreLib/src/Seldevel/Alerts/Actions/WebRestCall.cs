/*
 * Alert action that turns each alert into an HTTP request built from its settings, queues it, and
 * sends it from a background worker that retries failures. PerformStart creates the queue and a
 * cancellation source, then starts RestCallServicer as a long-running task. PerformAction filters
 * and throttles events, builds the request with CreateRestRequestItem, enqueues it and signals
 * _waitEvent. The worker sends the head item with PerformRestRequest and removes it only on
 * success; otherwise it waits RetrySeconds on _retryEvent and tries the same item again.
 * PerformStop cancels and sets both events so the worker wakes and exits. PerformTestAlert sends
 * one request synchronously without the queue.
 */
using CoreLib;
using MagHubShared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Common;
using Utils;

namespace Seldevel.Alerts.Actions
{
    public class WebRestCall : AlertAction
    {
        /// <summary>
        /// Holds a finished URL and body; Data is null when the method matches the name checked in
        /// CreateRestRequestItem.
        /// </summary>
        private class RestRequestIem
        {
            public string Address { get; set; }
            public HttpContent Data {get;set;}
        }

        /// <summary>
        /// Shared by PerformAction, which enqueues, and the worker, which sends. The head stays in
        /// place until it is sent successfully, so requests leave in order. It is null until
        /// PerformStart runs.
        /// </summary>
        private ConcurrentQueue<RestRequestIem> _restRequestQueue;

        /// <summary>
        /// Manual reset, so it stays set while items remain and the worker keeps looping without
        /// blocking; only the worker resets it, when it finds the queue empty.
        /// </summary>
        private readonly ManualResetEvent _waitEvent = new ManualResetEvent(false);
        /// <summary>
        /// Auto reset; the worker waits on it with a timeout between retries, and PerformStop sets
        /// it to cut that wait short.
        /// </summary>
        private readonly AutoResetEvent _retryEvent = new AutoResetEvent(false);
        /// <summary>
        /// Replaced on every start; the worker copies its token once, when it begins.
        /// </summary>
        private CancellationTokenSource _cancelToken = new CancellationTokenSource();

        public WebRestCall()
        {
        }

        public override string TypeID => ViewTree.PublishGroup(98023);

        public override string TypeName => ViewTree.PublishGroup(98046);

        /// <summary>
        /// The REST endpoint
        /// </summary>
        [Setting("https://api.rest-dummy.test/?hostname={{Host.PreferredName}}",ProductOS.NotSpecified, true)]
        public string RestAddress {get;set;}

        /// <summary>
        /// The REST REST Method (GET/PUT/POST/DELETE)
        /// </summary>
        [Setting("GET", ProductOS.NotSpecified, true)]
        public string RestMethod { get; set; }

        /// <summary>
        /// The REST DataType (Form/XML/JSON)
        /// </summary>
        [Setting("Form", ProductOS.NotSpecified, true)]
        public string RestDataType { get; set; }

        /// <summary>
        /// The REST Request Body (Form/XML/JSON)
        /// </summary>
        [Setting("example_only=true\ntarget_description={{Host.FullDisplayName}}\nmessage=Alert on {{DestinationHost.PreferredName}}!", ProductOS.NotSpecified, true)]
        public string Body { get; set; }

        /// <summary>
        /// How long to retry sending the REST request if it fails
        /// </summary>
        [Setting("60", ProductOS.NotSpecified, true)]
        public int RetrySeconds {get;set;}

        /// <summary>
        /// Only send a request if there are no items currently in the failure queue
        /// </summary>
        [Setting("true", ProductOS.NotSpecified, true)]
        public bool DiscardDuplicateFailures {get;set;}

        /// <summary>
        /// Limit the frequency of sending REST requests.  If we receive these events more frequently, we log the number of lost condition events the next time we do send data.
        /// </summary>
        [Setting(0, ProductOS.NotSpecified, true)]
        public double MaxRequestFrequency { get; set; }

        /// <summary>
        /// Date of last fully/partial successful REST call
        /// </summary>
        public DateTime LastRequestDateTime { get; set; }

        /// <summary>
        /// Count of condition failures that do not generate HTTP requests immediately due to MaxRequestFrequency.
        /// </summary>
        public int ConditionFailedCount { get; set; }


        /// <summary>
        /// Runs the request on the thread pool and blocks until it finishes. Any exception is
        /// unwrapped to its innermost message, so a status of 500 or more shows the response text
        /// carried by the HttpRequestException.
        /// </summary>
        public override string PerformTestAlert()
        {
            string restResult;
            try
            {
                restResult = Task.Run(async () =>
                {
                    var restRequestItem = CreateRestRequestItem();
                    return await PerformRestRequest(restRequestItem);
                }).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null) ex = ex.InnerException;
                restResult = ex.Message;
            }

            // Long results are cut: a 1500-character response returns its first 1000 characters
            // followed by the published suffix.
            if (restResult.Length > 1000)
            {
                restResult = restResult.Substring(0, 1000) + ViewTree.PublishGroup(98081);
            }

            return restResult;
        }

        /// <summary>
        /// Rebuilds the query string one parameter at a time. Each name=value value is unescaped,
        /// rendered as a template, escaped again and rejoined with its name. Pieces with no '=' or
        /// starting with '=' are copied unchanged, and empty pieces, such as those from
        /// "&amp;&amp;", are dropped. For example, hostname={{Host.PreferredName}} keeps the name
        /// hostname, and its value becomes the escaped rendered text.
        /// </summary>
        private RestRequestIem CreateRestRequestItem()
        {
            UriBuilder uriBuilder = new UriBuilder(RestAddress);
            // UriBuilder.Query includes the leading '?', so it is trimmed before splitting on '&'.
            string[] parameters = uriBuilder.Query.TrimStart('?').Split('&');

            StringBuilder newQueryStringBuilder = new StringBuilder();

            for (int i = 0; i < parameters.Length; i++)
            {
                string p = parameters[i];
                if (!string.IsNullOrEmpty(p))
                {
                    int parameterSeparatorIdx = p.IndexOf('=');
                    // The published separator goes between parameters only, never before the first
                    // kept one.
                    if (newQueryStringBuilder.Length > 0)
                    {
                        newQueryStringBuilder.Append(ViewTree.PublishGroup(76458));
                    }

                    if (parameterSeparatorIdx > 0)
                    {
                        string paramValue = Uri.UnescapeDataString(p.Substring(parameterSeparatorIdx + 1));
                        // The throttled-event count is added to the template data only when
                        // MaxRequestFrequency is greater than zero.
                        if (MaxRequestFrequency <= 0)
                        {
                            paramValue = Uri.EscapeDataString(RenderTemplate(paramValue));
                        }
                        else
                        {
                            var templateDataSource = CreateDefaultTemplateDataSource();
                            // ConditionFailedCount is read here, before PerformAction resets it to
                            // zero, so the request carries the number of throttled events.
                            templateDataSource.ConditionFailedCount = ConditionFailedCount;
                            paramValue = Uri.EscapeDataString(RenderTemplate(paramValue, templateDataSource));
                        }

                        newQueryStringBuilder.Append(p.Substring(0, parameterSeparatorIdx) + ViewTree.PublishGroup(5557) + paramValue);
                    }
                    else
                    {
                        newQueryStringBuilder.Append(p);
                    }

                }
            }

            uriBuilder.Query = newQueryStringBuilder.ToString();
            var restUrl = uriBuilder.ToString();

            HttpContent content = null;
            // When RestMethod matches the published name, compared with PathEquals, no body is
            // built and the request is sent without content.
            if (!RestMethod.PathEquals(ViewTree.PublishGroup(98090)))
            {
                content = GetBody(Body, RestDataType);
            }

            var restRequestItem = new RestRequestIem()
            {
                Address = restUrl,
                Data = content
            };
            return restRequestItem;
        }

        /// <summary>
        /// Sends one request and returns a status line plus the response body. Network and server
        /// failures surface as exceptions, which the caller must handle.
        /// </summary>
        private async Task<string> PerformRestRequest(RestRequestIem restRequestItem)
        {
            HttpRequestMessage restRequest = new HttpRequestMessage(new HttpMethod(RestMethod), restRequestItem.Address);

            //Support Username:Password@URL
            string userAuthInfo = new Uri(restRequestItem.Address).UserInfo;
            // User info in the URL, as in user:pw@host, is ASCII-encoded and Base64-encoded into
            // an Authorization header; "user:pw" becomes "dXNlcjpwdw==".
            if (!string.IsNullOrEmpty(userAuthInfo))
            {
                string auth = Convert.ToBase64String(Encoding.ASCII.GetBytes(userAuthInfo));
                restRequest.Headers.Authorization = new AuthenticationHeaderValue(ViewTree.PublishGroup(153828), auth);
            }

            if (restRequestItem.Data != null)
            {
                restRequest.Content = restRequestItem.Data;
            }

            //Used instead of WebRequest to support ServerNameIndication (TLS SNI required for some vhost hosting)
            HttpClient httpClient = new HttpClient(new HttpClientHandler());
            // Stamped before sending, with local time, so failed attempts and worker retries also
            // move the throttle window that PerformAction checks in UTC.
            LastRequestDateTime = DateTime.Now;
            HttpResponseMessage response = await httpClient.SendAsync(restRequest);

            string resultText = string.Format(ViewTree.PublishGroup(153839), (int)response.StatusCode, response.StatusCode.ToString(), Environment.NewLine, Environment.NewLine);
            // A failure while reading the body is appended to the text rather than thrown, so the
            // status still reaches the caller.
            try
            {
                var contentString = await response.Content.ReadAsStringAsync();
                resultText += contentString;
            }
            catch (Exception exCopyStream)
            {
                resultText += ViewTree.PublishGroup(153930) + exCopyStream.Message;
            }

            // A server error fails the request with the same text, so the queue keeps it and
            // retries it.
            if ((int)response.StatusCode >= 500)
                throw new HttpRequestException(resultText);

            // Statuses below 500, including 4xx, return normally, so the worker dequeues them and
            // does not retry.
            return resultText;
        }

        /// <summary>
        /// Each non-empty line is split at its first '='. The key is trimmed and the value is kept
        /// as written, and a later line with the same key overwrites an earlier one. The value is
        /// rendered only if it contains the published marker. A line without a value, such as
        /// "key=", maps the key to an empty string.
        /// </summary>
        private FormUrlEncodedContent BodyAsFormContent(string body)
        {
            var dic = new Dictionary<string, string>();
            var parameters = body.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parameters.Length; i++)
            {
                var p = parameters[i];
                if (!string.IsNullOrEmpty(p.Trim()))
                {
                    var keyValue = p.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[1].Contains(ViewTree.PublishGroup(98097)))
                        {
                            dic[keyValue[0].Trim()] = RenderTemplate(keyValue[1]);
                        }
                        else
                        {
                            dic[keyValue[0].Trim()] = keyValue[1];
                        }
                    }
                    else
                    {
                        dic[keyValue[0].Trim()] = "";
                    }
                }
            }

            var formContent = new FormUrlEncodedContent(dic);

            return formContent;
        }

        /// <summary>
        /// Walks the token tree recursively. Only string values held by a JProperty are replaced,
        /// and only when they contain the marker. Object and array property values, and other
        /// tokens, are only descended into.
        /// </summary>
        private void RenderJsonAsTemplates(JToken input)
        {
            foreach (var child in input)
            {
                var childProperty = child as JProperty;
                if (childProperty != null)
                {
                    if (childProperty.Value.Type == JTokenType.String && childProperty.Value.ToString().Contains(ViewTree.PublishGroup(98097)))
                    {
                        childProperty.Value = RenderTemplate(childProperty.Value.ToString());
                    }
                    else if (childProperty.Value.Type == JTokenType.Object)
                    {
                        RenderJsonAsTemplates(childProperty);
                    }
                    else if (childProperty.Value.Type == JTokenType.Array)
                    {
                        RenderJsonAsTemplates(childProperty);
                    }
                }
                else
                {
                    if (child != null)
                    {
                        RenderJsonAsTemplates(child);
                    }
                }
            }
        }

        /// <summary>
        /// An empty or null type, or the first published name, gives form content. The next names
        /// map to JSON, XML and two fixed media types. Any other value, such as a literal media
        /// type, is used as the content type itself.
        /// </summary>
        private HttpContent GetBody(string body, string type = null)
        {
            if (string.IsNullOrEmpty(type) || type.PathEquals(ViewTree.PublishGroup(98102)))
            {
                return BodyAsFormContent(body);
            }
            if (type.PathEquals(ViewTree.PublishGroup(98111)))
            {
                return BodyAsJson(body);
            }
            if (type.PathEquals(ViewTree.PublishGroup(98120)))
            {
                return BodyAsXML(body);
            }
            if (type.PathEquals(ViewTree.PublishGroup(98127)))
            {
                return BodyAsStringType(body, ViewTree.PublishGroup(98147));
            }
            if (type.PathEquals(ViewTree.PublishGroup(98138)))
            {
                return BodyAsStringType(body, ViewTree.PublishGroup(76676));
            }
            return BodyAsStringType(body, type);
        }

        private StringContent BodyAsJson(string body)
        {
            // The body must be a JSON object; JObject.Parse throws otherwise, and that exception
            // leaves PerformAction before anything is queued.
            var jsonBody = JObject.Parse(body);
            RenderJsonAsTemplates(jsonBody);
            return new StringContent(JsonConvert.SerializeObject(jsonBody), Encoding.UTF8, ViewTree.PublishGroup(98168));
        }

        private StringContent BodyAsXML(string body)
        {
            var document = new XmlDocument { XmlResolver = null };
            // DTD processing is prohibited and no resolver is set, so a body containing a DTD
            // makes Load throw an XmlException.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(body)))
            using (XmlReader reader = XmlReader.Create(stream, readerSettings))
            {
                document.Load(reader);
            }

            var navigator = document.CreateNavigator();
            // First pass: nodes selected by the published XPath expression whose value contains
            // the marker are replaced with their rendered text.
            var nodes = navigator.Select(ViewTree.PublishGroup(98201)).GetEnumerator();
            while (nodes.MoveNext())
            {
                //This is why we don't support complex xpath selection - We are modifying the enumerator here
                var node = (XPathNavigator)nodes.Current;
                if (!string.IsNullOrEmpty(node.Value) && node.Value.Contains(ViewTree.PublishGroup(98097)))
                {
                    node.SetValue(RenderTemplate(node.Value));
                }
            }
            // Second pass: attributes of the selected nodes are rendered the same way.
            nodes = navigator.Select(ViewTree.PublishGroup(98256)).GetEnumerator();
            while (nodes.MoveNext())
            {
                var node = (XPathNavigator)nodes.Current;
                if (node.HasAttributes)
                {
                    // A clone is moved across the attributes, so the enumerator's current
                    // navigator keeps its position.
                    XPathNavigator attributeNode = node.Clone();
                    var canMove = attributeNode.MoveToFirstAttribute();
                    while (canMove)
                    {
                        if (attributeNode.Value != null && attributeNode.Value.Contains(ViewTree.PublishGroup(98097)))
                        {
                            attributeNode.SetValue(RenderTemplate(attributeNode.Value));
                        }

                        canMove = attributeNode.MoveToNextAttribute();
                    }
                }
            }
            // OuterXml serialises the edited document, so both passes appear in the sent body.
            return new StringContent(navigator.OuterXml, Encoding.UTF8, ViewTree.PublishGroup(98303));
        }

        private StringContent BodyAsStringType(string body, string type)
        {
            // The body is rendered only when it contains the marker; otherwise it is sent as
            // written.
            if (body.Contains(ViewTree.PublishGroup(98097)))
            {
                body = RenderTemplate(body);
            }
            return new StringContent(body, Encoding.UTF8, type);
        }

        /// <summary>
        /// Worker loop that runs until cancelled: it waits for a signal, sends the head of the
        /// queue, and retries that same item after a timed wait if the send throws.
        /// </summary>
        private void RestCallServicer()
        {
            var cancelToken = _cancelToken.Token;
            while (true)
            {
                // wait for new requests to process
                var waitOfRequests = _waitEvent.WaitOne();

                // PerformStop sets _waitEvent after cancelling, so this check runs right away and
                // the worker exits.
                if (cancelToken.IsCancellationRequested)
                {
                    return;
                }

                RestRequestIem restRequestItem; // request pending
                // Peek rather than dequeue keeps the item in place for a retry.
                if (!_restRequestQueue.TryPeek(out restRequestItem))
                {
                    _waitEvent.Reset();
                    // Checking again after the reset keeps a signal from PerformAction that
                    // arrived between the peek and the reset from being lost.
                    if (!_restRequestQueue.IsEmpty) _waitEvent.Set();
                    continue;
                }

                try
                {
                    // Wait wraps any failure in an AggregateException, which the catch below
                    // handles, so the item is dequeued only after a normal return.
                    PerformRestRequest(restRequestItem).Wait();
                    _restRequestQueue.TryDequeue(out restRequestItem);
                }
                catch (Exception)
                {
                    // With RetrySeconds at 60, the worker pauses up to 60 seconds, or until
                    // PerformStop sets the event, and then loops back to the same head item.
                    _retryEvent.WaitOne(TimeSpan.FromSeconds(RetrySeconds));
                }
            }
        }

        /// <summary>
        /// Async event to process the alert action:  This will queue a REST request
        /// </summary>
        public override void PerformAction(DatabaseTree state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            // The order is: drop the event while failures are queued, then throttle, then build
            // and enqueue. An event dropped by DiscardDuplicateFailures is not added to
            // ConditionFailedCount.
            LastPerformResultDescription = ViewTree.PublishGroup(98334);

            if (DiscardDuplicateFailures)
            {
                if (!_restRequestQueue.IsEmpty)
                {
                    //Discarding an alert action if there are items in the restRequestQueue
                    return;
                }
            }

            if (MaxRequestFrequency > 0)
            {
                // With MaxRequestFrequency 30 and the last send at t=0, an event at t=20 only
                // raises the count, while one at t=40 passes; traceEventArgs must be non-null
                // here.
                if (LastRequestDateTime.ToUniversalTime() + TimeSpan.FromSeconds(MaxRequestFrequency)
                    > traceEventArgs.TraceDate.ToUniversalTime())
                {
                    //Update the ConditionFailedCount so the next time that a rest
                    //request is sent we can provide a message summary that some conditionFailed events
                    //were discarded.
                    ++ConditionFailedCount;
                    return;
                }
            }

            RestRequestIem restRequestItem = CreateRestRequestItem();
            // Reset only after CreateRestRequestItem has put the count into the query values.
            ConditionFailedCount = 0;
            _restRequestQueue.Enqueue(restRequestItem);

            // Wakes the worker, which keeps looping until it finds the queue empty.
            _waitEvent.Set();
        }

        protected override void PerformStart()
        {
            //Restart the request queue
            _restRequestQueue = new ConcurrentQueue<RestRequestIem>();
            _cancelToken = new CancellationTokenSource();
            // The returned task is not kept; the worker stops only through the token and events.
            var task = Task.Factory.StartNew(RestCallServicer, TaskCreationOptions.LongRunning);
        }

        protected override void PerformStop()
        {
            // Each start creates a new token source, so only the worker of this run exits.
            _cancelToken.Cancel();

            _waitEvent.Set();
            // Both events are set so the worker wakes from whichever wait it is in; _waitEvent
            // stays set, so a later worker finds an empty queue on its first pass and resets it.
            _retryEvent.Set();
        }
    }
}
