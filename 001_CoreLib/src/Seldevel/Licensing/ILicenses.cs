using System;
using System.Collections.Generic;
using Remoting;
using Seldevel.ExceptionManagement;

namespace Seldevel.Licensing
{
	/// <summary>
	/// Values are explicit. Standard is 1, Professional 3 and Free 100, so the stored numbers must
	/// not change.
	/// </summary>
	[Contract(1)]
	public enum LicenseStatusMode
	{
		/// <summary>Asks for the stored default mode when a licence is applied.</summary>
		Inherit = -1,
		Unknown,
		Standard,
		Professional = 3,
		Free = 100,
		// Modes the program tests for that the engine does not produce: each is its own value.
		Eval,
		Trial,
		Valid,
		ValidProfessional,
		Expired,
		Unlicensed,
		Ok,
		OpenSource,
		SupporterEdition,
		NotActivated,
		InstanceStyle
	}

	/// <summary>
	/// Says where the entitlement came from.
	/// </summary>
	[Contract(1)]
	public enum EntitlementSource
	{
		None,
		Bundle,
		KeyCode,
		Trial,
		// Tested for by the program, not produced by the engine.
		PortalOrOfflineLicense
	}

	/// <summary>
	/// Members without a Member attribute carry no contract number, so they are left out of the
	/// contract payload.
	/// </summary>
	[Contract(1)]
	public interface ILicense : IDisposable
	{
		/// <summary>
		/// The Member numbers are not in declaration order. Numbers 6, 8, 9 and 10 are unused here.
		/// </summary>
		[Member(13)] string ID { get; set; }

		bool IsOK { get; }

		[Member(1)]
		EntitlementSource Source { get; set; }

		bool Registered { get; }
		bool Entitled { get; }

		[Member(2)]
		LicenseStatusMode EntitledMode { get; set; }

		/// <summary>
		/// EffectiveMode can differ from EntitledMode and AttemptedMode. Apply and
		/// ChangeEffectiveMode set it.
		/// </summary>
		[Member(4)]
		LicenseStatusMode EffectiveMode { get; set; }

		[Member(3)]
		LicenseStatusMode AttemptedMode { get; set; }

		[Member(17)]
		int TrialDaysRemaining { get; set; }

		[Member(18)]
		int DaysRunInTrial { get; set; }

		[Member(19)]
		DateTime TrialExpirationDate { get; set; }

		/// <summary>
		/// This has no Member attribute, so exception details are not part of the contract payload.
		/// </summary>
		ExceptionBundle ExceptionBundle { get; }

		[Member(27)]
		bool Applied { get; set; }

		[Member(14)]
		bool ServerCheckPending { get; set; }

		/// <summary>
		/// The modes the effective mode may be set to.
		/// </summary>
		[Member(15)]
		List<LicenseStatusMode> AllowedModes { get; set; }

		[Member(5)]
		bool ActiveTrial { get; set; }

		[Member(16)]
		bool TrialExpired { get; set; }

		[Member(20)]
		int TrialRunCount { get; set; }

		[Member(21)]
		DateTime InstallDate { get; set; }

		[Member(28)]
		int LicenseCount { get; set; }

		string LicenseCountString { get; }

		[Member(12)]
		string LicenseKeyCode { get; set; }

		[Member(7)]
		DateTime MaintenanceGoodThrough { get; set; }

		[Member(25)]
		string MachineID { get; set; }

		[Member(26)]
		string ProgramVersion { get; set; }

		DateTime IssueDate { get; }
		DateTime ExpirationDate { get; }

		/// <summary>
		/// Nullable, because a license need not have a stop date.
		/// </summary>
		[Member(30)]
		DateTime? StopDate { get; set; }

		[Member(34)]
		bool CanContinueOveruse { get; set; }

		/// <summary>
		/// Goes with CanContinueOveruse and ContinueOveruse when the license count is exceeded.
		/// </summary>
		[Member(40)]
		string OveruseOverrideKey { get; set; }

		[Member(33)]
		string OveruseMessage { get; set; }

		/// <summary>
		///     Reason the license is not valid.
		/// </summary>
		[Member(11)]
		InvalidReason InvalidReason { get; set; }

		[Member(35)]
		string MaintenanceMessage { get; set; }

		[Member(36)]
		string MessageForUser { get; set; }

		[Member(37)]
		string MaintenanceURL { get; set; }

		[Member(22)]
		string Username { get; set; }

		[Member(29)]
		string Email { get; set; }

		[Member(24)]
		DateTime BuildDate { get; set; }

		/// <summary>
		///     Checks the license key to see if the simulation methods are enabled in this build.
		///     Throws if invalid feature, DateIssue, or Build date...
		/// </summary>
		bool SimulatorEnabled { get; }

		[Member(32)]
		bool IsSubscription { get; set; }

		[Member(23)]
		SubscriptionStatus SubscriptionStatus { get; set; }

		[Member(38)]
		DateTime SubscriptionRenewalDate { get; set; }

		[Member(39)]
		bool SubscriptionNeedsServerCheck { get; set; }

		/// <summary>
		/// Takes the mode to apply as effective.
		/// </summary>
		void Apply(LicenseStatusMode effectiveMode);
		void ContinueOveruse();
		void RefreshFromServer();
		/// <summary>
		/// HasServerFlag and ServerValue look up values by a name string.
		/// </summary>
		bool HasServerFlag(string FlagName);
		string ServerValue(string ParamName);

		[Member(31)]
		string[] DebugInfo { get; set; }

		void LockLicense();
		bool IsFreeMode();
		bool IsStdMode();
		bool IsProMode();
		bool IsCloudConnectEnabled();
		bool IsMaintenanceActive();
	}

	/// <summary>
	/// Values are explicit, so stored or transmitted numbers keep their meaning.
	/// </summary>
	[Contract(1)]
	public enum SubscriptionStatus
	{
		Terminated = 0,
		Active = 1,
		Cancelled = 2,
		Failed = 3,
		ExpiredNoServer = 4,
		Expired = 5,
		// Tested for by the program, not produced by the engine.
		Grace = 6
	}

	/// <summary>
	/// Gives a single reason why a license is not valid. None means no reason is recorded.
	/// </summary>
	[Contract(1)]
	public enum InvalidReason
	{
		None,
		KeyNotOK,
		InvalidSignature,
		BundleExpired,
		MaintenanceExpired,
		StopTimeExpired,
		SubscriptionExpired,
		EditionNotEntitled,
		MachineIDMismatch,
		VersionMismatch,
		KeyCodeMismatch,
		InvalidKeyString,
		ServerCheckRequired,
		KeyMaintenanceExpired,
		TempKeyExpired,
		WrongProduct,
		TrialExpired,
		Overuse,
		EffectiveModeNotEntitled,
		ExceptionOccured,
		// Reasons the program tests for that the engine does not produce: each is its own value.
		InvalidAccount,
		Expired,
		NetworkActivationRevoked,
		PortalLicenseExpired,
		EnterpriseLicenseDeploymentTypeNotSupported,
		ActivationCorrupt,
		InvalidLocalUseActivationSignature
	}
}
