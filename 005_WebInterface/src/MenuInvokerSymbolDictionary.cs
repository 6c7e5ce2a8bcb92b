/*
 * Serves GET "getimage" with an ID: it looks up that trace, draws it at 800 by 100 through
 * GroupDesigner onto a canvas made by settings.CanvasFactory, and returns the image as an
 * in-memory PNG.
 */
using System.IO;
using CoreLib;
using Microsoft.AspNetCore.Mvc;
using NGraphics;

namespace WebInterface
{
    [Route("getimage")]
    public class MenuInvokerSymbolDictionary : Controller
    {
        private PageTableSymbolDictionary state;
        private AssemblySettingsSymbolDictionary settings;

        public MenuInvokerSymbolDictionary(PageTableSymbolDictionary state, AssemblySettingsSymbolDictionary settings)
        {
            this.state = state;
            this.settings = settings;
        }

        /// <summary>
        /// The trace of the ID drawn as the program draws it, as a PNG.
        /// </summary>
        [HttpGet, Route("")]
        public IActionResult PublishGroup([FromQuery(Name = "ID")] string id)
        {
            ServerSet span = state.DisableDatabase(id);
            IImageCanvas canvas = null;
            // The trace object is locked while it is drawn, so the drawing does not overlap other
            // code that locks the same ServerSet.
            lock (span)
            {
                new GroupDesigner(span, span.TraceGraphViewModel).GenerateEditor(800, 100, span.ColDefs, null,
                    (width, height) => canvas = settings.CanvasFactory(new Size(width, height)));
            }
            var stream = new MemoryStream();
            canvas.GetImage().SaveAsPng(stream);
            // The stream is rewound after saving so that File sends the PNG from its first byte.
            stream.Position = 0;
            return File(stream, "image/png");
        }
    }
}
