/*
 * Answers yes-or-no questions about a license's mode and maintenance, and turns a mode into
 * display text. Each mode test compares one mode value with one LicenseStatusMode constant.
 * IsCloudConnectEnabled builds on the license's own IsProMode, IsStdMode and IsMaintenanceActive,
 * which RemoteLicense implements by calling back into these helpers.
 */
using System;
using Seldevel.Licensing;

namespace CoreLib
{
    public static class LicenseExtensions
    {
        /// <summary>
        /// Invokes the provider on every call, so the answer reflects whatever mode it returns at
        /// that moment.
        /// </summary>
        public static bool IsFree(this Func<LicenseStatusMode> modeProvider)
        {
            return modeProvider() == LicenseStatusMode.Free;
        }

        public static bool IsFree(this LicenseStatusMode mode)
        {
            return mode == LicenseStatusMode.Free;
        }

        public static bool IsFree(ILicense license)
        {
            return license.EffectiveMode == LicenseStatusMode.Free;
        }

        public static bool IsPro(ILicense license)
        {
            return license.EffectiveMode == LicenseStatusMode.Professional;
        }

        public static bool IsStandard(ILicense license)
        {
            return license.EffectiveMode == LicenseStatusMode.Standard;
        }

        /// <summary>
        /// A Professional or Standard effective mode is required first; any other mode returns
        /// false without the maintenance check being made.
        /// </summary>
        public static bool IsCloudConnectEnabled(ILicense license)
        {
            if (!license.IsProMode() && !license.IsStdMode())
                return false;
            return license.IsMaintenanceActive();
        }

        public static bool IsMaintenanceActive(ILicense license)
        {
            // The date test passes MaintenanceGoodThrough and the current local time to
            // RegistryType.PublishGroup; because the two conditions are or-ed, a subscription
            // makes the result true whatever that test returns.
            return RegistryType.PublishGroup(license.MaintenanceGoodThrough, DateTime.Now) || license.IsSubscription;
        }

        /// <summary>
        /// Standard is the only mode whose text differs between short and detailed form; any mode
        /// other than the three named ones gets the default text.
        /// </summary>
        private static string GetModeName(LicenseStatusMode mode, bool detailed)
        {
            switch (mode)
            {
                case LicenseStatusMode.Free:
                    return ViewTree.PublishGroup(60207);
                case LicenseStatusMode.Professional:
                    return ViewTree.PublishGroup(60216);
                case LicenseStatusMode.Standard:
                    return detailed ? ViewTree.PublishGroup(60240) : ViewTree.PublishGroup(60223);
                default:
                    return ViewTree.PublishGroup(60247);
            }
        }

        public static string GetEffectiveModeName(this ILicense license) => GetModeName(license.EffectiveMode, false);

        public static string GetEffectiveModeDetailedName(this ILicense license) => GetModeName(license.EffectiveMode, true);

        public static string GetEntitledModeName(this ILicense license) => GetModeName(license.EntitledMode, false);

        public static string GetEntitledModeDetailedName(this ILicense license) => GetModeName(license.EntitledMode, true);

        /// <summary>
        /// Starts from ConfigEventArgs.nextAddress and appends the formatted key-code text only
        /// when LicenseKeyCode is non-empty, so a null or empty key returns the starting value
        /// unchanged.
        /// </summary>
        public static string GetLicenseDetails(this ILicense license)
        {
            string str = ConfigEventArgs.nextAddress;
            if (!string.IsNullOrEmpty(license.LicenseKeyCode))
                str += string.Format(ViewTree.PublishGroup(60262), new object[1]
                {
                    license.LicenseKeyCode
                });
            return str;
        }
    }
}
