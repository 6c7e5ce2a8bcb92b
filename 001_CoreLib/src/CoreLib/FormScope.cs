/*
 * Builds a panel that lists open source licenses from embedded resources. The license entries are
 * parsed once, lazily. An instance's PublishGroup takes the panel from the supplied delegate along
 * with the master CSS, then renders a template with the licenses. It then installs a script engine
 * with a toggle callback and loads the resulting HTML into the panel.
 */
using NGraphics;
using System;
using System.Collections.Generic;
using System.Linq;
using AngleSharp.Html.Dom;

namespace CoreLib
{
    public class FormScope
    {
        public static readonly FunctionProvider jx = FunctionProvider.DeleteVector(ViewTree.PublishGroup(2279), 1f);

        public const int colorInstance = 580;
        public const int nextAddress = 650;

        /// <summary>
        /// Loaded on first use, which is the first FormScope construction through ka. In Lazy's
        /// default mode, an exception from GenerateLicenseInfo is cached and rethrown on every
        /// later access.
        /// </summary>
        private static Lazy<Seldevel.ViewModel.OpenSourceProductLicense[]> licenseLoader = new Lazy<Seldevel.ViewModel.OpenSourceProductLicense[]>(GenerateLicenseInfo);
        private static Lazy<string> masterCssLoader = new Lazy<string>(() => ScreenResources.Resources.GetString(ViewTree.PublishGroup(99085), true));
        public static string MasterCss { get => masterCssLoader.Value; }

        public Seldevel.ViewModel.OpenSourceProductLicense[] ka = licenseLoader.Value;

        public void PublishGroup(RegistryStack createPanel)
        {
            var PanelDiv = createPanel(masterCssLoader.Value);
            
            string key = ViewTree.PublishGroup(2067);
            string value = ScreenResources.Resources.GetString(key, true);
            
            var eexlates = new Dictionary<string, object>
            {
                [ViewTree.PublishGroup(2120)] = ka
            };

            // The template is rendered with a loader that returns null for every path.
            string html = new DriveStream(false).CloseComponent(key, value, eexlates, new EmptyResourceLoader());

            PanelDiv.JSEngine = new IconHelper(null, new Type[]
            {
                Type.GetTypeFromHandle(MethodStream.PublishGroup()),
                Type.GetTypeFromHandle(ProjectConverter.PublishGroup()),
                Type.GetTypeFromHandle(VectorHelper.PublishGroup()),
                Type.GetTypeFromHandle(PathSerializer.PublishGroup())
            }, false);

            // If the title has the class, the class is removed and the content shows the license
            // whose ID matches; otherwise the class is added and the content is cleared. The
            // panel's SearchBookmark runs after either branch, and First throws when no license
            // has that ID.
            PanelDiv.JSEngine.Add(ViewTree.PublishGroup(2137), (string id, IHtmlElement titleDiv, IHtmlElement contentDiv) =>
            {
                if (titleDiv.ClassList.Contains(ViewTree.PublishGroup(99072)))
                {
                    titleDiv.ClassList.Remove(ViewTree.PublishGroup(99072));
                    contentDiv.TextContent = ka.First(language => language.ID == id).LicenseContent;
                }
                else
                {
                    titleDiv.ClassList.Add(ViewTree.PublishGroup(99072));
                    contentDiv.TextContent = "";
                }
                PanelDiv.SearchBookmark();
            });
            
            PanelDiv.PublishGroup(html);

        }

        private class EmptyResourceLoader : ComponentOptions
        {
            public override byte[] AllocateFile(string path)
            {
                return null;
            }
        }

        public delegate VectorFactory RegistryStack(string masterCss);

        private static Seldevel.ViewModel.OpenSourceProductLicense[] GenerateLicenseInfo()
        {
            var keys = ScreenResources.Resources.GetResourceEntries(ViewTree.PublishGroup(2164));
            var data = new List<Seldevel.ViewModel.OpenSourceProductLicense>();

            var id = 0;
            foreach (var key in keys)
            {
                var value = ScreenResources.Resources.GetString(key, true);
                // Splits into at most four parts and drops empty entries, so blank lines are
                // skipped and the fourth part keeps the rest of the text with its line breaks.
                // Fewer than four non-empty lines makes parts[3] throw.
                var parts = value.Split(new[] { '\n' }, 4, StringSplitOptions.RemoveEmptyEntries);

                // IDs count 1, 2, 3 and so on in resource order, before sorting, so they do not
                // follow the displayed order.
                var pr = new Seldevel.ViewModel.OpenSourceProductLicense
                {
                    ID = (++id).ToString(),
                    ProductName = parts[0],
                    LicenseType = parts[1],
                    LicenseLink = parts[2],
                    LicenseContent = parts[3]
                };
                
                // Any entry whose link is not an absolute URI with a scheme beginning with "http"
                // aborts the whole load.
                if (!Uri.TryCreate(pr.LicenseLink, UriKind.Absolute, out var uri) ||
                    !uri.Scheme.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new Exception($"{ViewTree.PublishGroup(2212)}{pr.LicenseLink}");
                }

                data.Add(pr);
            }

            return data.OrderBy(license => license.ProductName).ToArray();
        }
    }
}
