/*
 * Declares the license service: key checks and validation, applying a license by ID under a
 * LicenseStatusMode, overuse and server refresh, and reading the current license.
 */
using System;
using System.Threading.Tasks;
using Seldevel.Settings;

namespace Seldevel.Licensing
{
	public interface ILicenseService
	{
		event CoreLib.SelectionTable LicenseApplied;

		event CoreLib.SelectionTable RemoteLicenseApplied;

		/// <summary>
		/// Returns whether the key can be applied; the parsed key and the error text come back
		/// through the out parameters.
		/// </summary>
		bool CanApplyLicenseKey(string licenseKey, out CoreLib.DockingPaneCollection parsedKey, out string error);

		ILicense ValidateLicense();

		Task<ILicense> ValidateLicenseKey(string licenseKey, string username, string email, string overuseOverride);

		Task<ILicense> HandlePowerUpUrl(Uri uri);

		void ApplyLicense(string licenseID, LicenseStatusMode effectiveMode);

		void ContinueOveruse(string licenseID);

		void RefreshFromServer(string licenseID);

		ILicense ChangeEffectiveMode(LicenseStatusMode mode);

		void ApplyLicenseOnRestart(string licenseID, LicenseStatusMode mode);

		ILicense GetCurrent();

		string[] GetDebugInfo(bool incBundleValues, bool includeKey);
	}
}
