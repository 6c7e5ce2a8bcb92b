using System;
using Seldevel.WebInterface.Services;

namespace WebInterface
{
    /// <summary>
    /// What the program hands the web interface at start beside its state: how to make a canvas
    /// for the trace image, the content root and where exceptions go.
    /// </summary>
    public class AssemblySettingsSymbolDictionary
    {
        public CanvasCreationDelegate CanvasFactory { get; set; }

        public string ContentRoot { get; set; }

        public Action<Exception> ExceptionSink { get; set; }
    }
}
