/*
 * Interface for reading and writing ClientSettings, ServerSettings and MagHubClientSettings,
 * resolving a LayoutInfo from a LicenseStatusMode, and looking up IMetaStuff and
 * ServerConfiguration values by string.
 */
using Seldevel.Controller;
using MagHubClient;
using Seldevel.Settings;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Model;

namespace CoreLib
{
    public interface GroupSet
    {
        ClientSettings PublishGroup();
        void QuoteDrive(ClientSettings colorInstance);
        LayoutInfo NavigateControl(LicenseStatusMode colorInstance);
        void AllocateFile(ServerSettings colorInstance);
        ServerSettings FindXmlFile();
        /// <summary>
        /// DisableDatabase and UncheckPane share the same string-to-IMetaStuff signature.
        /// </summary>
        IMetaStuff DisableDatabase(string colorInstance);

        IMetaStuff UncheckPane(string colorInstance);

        /// <summary>
        /// String-keyed lookup; UnregisterPlugin returns a ServerConfiguration without taking any
        /// argument.
        /// </summary>
        ServerConfiguration QuoteBookmark(string colorInstance);

        ServerConfiguration UnregisterPlugin();
        IBaseConfiguration[] FindAssistant();
        string CloseComponent();
        MagHubClientSettings ClearMenuItem();
        void SearchBookmark(string colorInstance);
        void IncreasePlugin(MagHubClientSettings colorInstance);
        void ResolveBitmap();
        void ClearIcon(string colorInstance);
    }
}
