/*
 * Treats five negative float constants as markers kept apart from real measurements, and turns
 * floats into display strings. Marker tests compare with ==, which works because each marker is a
 * whole number small enough to be stored exactly in a float. The two formatters test the markers
 * and other negative or NaN values first and format only what remains.
 */
using System;
using System.Globalization;

namespace CoreLib
{
    public static class DriveSet
    {
        public const int colorInstance = -4194304;
        
        /// <summary>
        /// avd has the same numeric value as the int constant colorInstance, so an int holding
        /// colorInstance converts to a float that QuoteDrive recognizes.
        /// </summary>
        public static readonly float avd  = -4194304f;
        public static readonly float nextAddress   = -4194303f;
        public static readonly float rootNode = -4194302f;
        public static readonly float nameAvailable = -4194301f;
        public static readonly float queryHandle = -4194300f;
        /// <summary>
        /// NaN never equals itself, so two NaNs are handled first as a match; otherwise an exact
        /// match or a gap strictly below tolerance counts, e.g. 1.0 and 1.05 with tolerance 0.1
        /// match while 1.0 and 1.2 do not, and a tolerance of zero accepts only exact equality.
        /// </summary>
        public static bool PublishGroup(float first, float second, float tolerance)
        {
            if (float.IsNaN(first) && float.IsNaN(second)) return true;
            if (float.IsNaN(first) || float.IsNaN(second)) return false;
            if (first == second) return true;
            return Math.Abs(first - second) < tolerance;
        }
        
        public static bool QuoteDrive(float value)
            => value == avd;

        public static bool NavigateControl(float value)
            => QuoteDrive(value) || UncheckPane(value);

        public static bool AllocateFile(float value)
            => value == queryHandle;

        public static bool FindXmlFile(float value)
            => value < 0;

        public static bool DisableDatabase(float value)
            => value == rootNode;

        public static bool UncheckPane(float value)
            => value == nextAddress;

        
        public static string QuoteBookmark(
            float value,
            int decimals = 2,
            string suffix = " ms",
            IFormatProvider provider = null)
        {
            if (provider == null) provider = CultureInfo.CurrentUICulture;

            if (QuoteDrive(value))
                return ViewTree.PublishGroup(5477);

            // Any negative value other than avd returns this string, the other four markers
            // included.
            if (FindXmlFile(value))
                return ViewTree.PublishGroup(76793);

            // NaN fails the < 0 test above and returns here.
            if (UncheckPane(value) || float.IsNaN(value) || value < 0)
                return ViewTree.PublishGroup(76800);

            // Formatting goes through provider, so the decimal separator follows CurrentUICulture
            // unless a provider is passed; the suffix, " ms" by default, is then joined by
            // BookmarkType.PublishGroup.
            string format = BitmapInfo.PublishGroup(ViewTree.PublishGroup(76803), decimals, ViewTree.PublishGroup(3742));
            object[] formatArgs = ClientTable.PublishGroup(1);
            formatArgs[0] = value;
            return BookmarkType.PublishGroup(string.Format(provider, format, formatArgs), suffix);
        }

        public static string UnregisterPlugin(float value)
        {
            if (QuoteDrive(value))
                return string.Empty;
            
            if (FindXmlFile(value))
                return ViewTree.PublishGroup(76793);
            
            if (UncheckPane(value) || float.IsNaN(value) || value < 0)
                return ViewTree.PublishGroup(76800);
            
            // Math.Round on a double rounds halves to even, so 2.5 gives 2 and 3.5 gives 4;
            // string.Format without a provider uses the current culture.
            return string.Format(ViewTree.PublishGroup(76812), Math.Round((double)value));
        }

        /// <summary>
        /// A TimeSpan holds 10,000 ticks per millisecond, so integer division gives whole
        /// milliseconds with the remainder dropped, e.g. 1.5 seconds (15,000,000 ticks) becomes
        /// 1500; a negative span gives a negative value and takes the negative branch.
        /// </summary>
        public static string QuoteBookmark(TimeSpan value)
            => QuoteBookmark(value.Ticks / 10000L, 2, ViewTree.PublishGroup(1919), VectorCollection.colorInstance);
    }
}
