/*
 * Answers GET requests on getsampledata that carry an ID query value. The injected archives object
 * maps the ID to an object, and that object's picture is rendered into a memory stream. The stream
 * is then sent back as a named file download.
 */
using System;
using System.IO;
using CoreLib;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utils;

namespace WebInterface
{
    [Route("getsampledata")]
    public class ClientScopeSymbolDictionary : Controller
    {
        private PageTableSymbolDictionary archives;

        public ClientScopeSymbolDictionary(PageTableSymbolDictionary archives)
        {
            this.archives = archives;
        }

        [HttpGet]
        [Route("")]
        public IActionResult PublishGroup([FromQuery(Name = "ID")] string id)
        {
            var temp = archives.DisableDatabase(id);
            // Requests that get the same object take turns here, so one render finishes before the
            // next one starts.
            lock (temp)
            {
                // Load it into memory and go
                var stream = new MemoryStream();
                var from = default(DateTime);
                DiskDictionarySymbolDictionary.PublishGroup(ref from);
                var to = default(DateTime);
                DiskDictionarySymbolDictionary.PublishGroup(ref to);
                // Wait blocks until the stream is fully written, which the rewind and return below
                // depend on.
                temp.RebuildPciture(stream, -1, from, to).Wait();
                // Rewinds the stream so the file result reads from the first byte instead of from
                // the end.
                stream.Position = 0;
                // The content type and a name suffix come from lookups; the download name is the
                // host's preferred name plus that suffix.
                return File(stream, DriveListSymbolDictionary.PublishGroup(2102), ConditionTokenSymbolDictionary.PublishGroup(temp.TargetHost.PreferredName, DriveListSymbolDictionary.PublishGroup(2133)));
            }
        }
    }
}
