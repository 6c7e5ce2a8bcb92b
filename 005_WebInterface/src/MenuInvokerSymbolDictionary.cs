using Microsoft.AspNetCore.Mvc;

namespace WebInterface
{
    /// <summary>
    /// Routed under getimage. The constructor only stores the injected state and settings.
    /// </summary>
    [Route("getimage")]
    class MenuInvokerSymbolDictionary : Controller
    {
        private PageTableSymbolDictionary state;
        private AssemblySettingsSymbolDictionary settings;

        public MenuInvokerSymbolDictionary(PageTableSymbolDictionary state, AssemblySettingsSymbolDictionary settings)
        {
            this.state = state;
            this.settings = settings;
        }
    }
}
