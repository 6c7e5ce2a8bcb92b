using System.IO;
using CoreLib;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    /// <summary>
    /// The scriptable packet generator: a JavaScript packet generator running the script file that
    /// the backdoor settings name under its ID.
    /// </summary>
    public class DockingPaneToken : JavascriptPacketGen
    {
        public DockingPaneToken()
        {
            GetEngineJavascriptCode = () => File.ReadAllText(SelectMenuItem());
        }

        /// <summary>
        /// The script file the backdoor settings name; null when they name none.
        /// </summary>
        public static string SelectMenuItem()
        {
            return StubTree.PublishGroup.Value<string>("Scriptable");
        }
    }
}
