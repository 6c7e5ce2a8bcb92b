/*
 * Holds one license entry: an ID, the product name, the license type, a link and the full license
 * text.
 */
using System.Dynamic;

namespace Seldevel.ViewModel
{
    public class OpenSourceProductLicense
    {
        public OpenSourceProductLicense() { }

        public string ID { get; set; }

        public string ProductName { get; set; }

        public string LicenseType { get; set; }

        public string LicenseLink { get; set; }

        public string LicenseContent { get; set; }
    }
}
