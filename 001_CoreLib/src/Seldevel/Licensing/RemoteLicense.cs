/*
 * Holds a snapshot of license state and forwards actions to an ILicenseService. The EditorManager
 * constructor, which the implicit conversion also uses, copies the license values and then locks
 * the object; after that, setters that call EnsureUnlocked throw, while others such as
 * AllowedModes, CanContinueOveruse, ExpirationDate and the overuse, maintenance-text and
 * subscription properties stay writable. Entitled, IsOK and the mode tests are computed from the
 * stored fields, partly through LicenseExtensions. Apply, ContinueOveruse and RefreshFromServer
 * use the service field directly, so SetService has to come first.
 */
using CoreLib;
using Newtonsoft.Json.Linq;
using Remoting;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;

namespace Seldevel.Licensing
{
    [ConstructClass(ConstructType.Service)]
    public class RemoteLicense : ILicense, IDisposable
    {
        /// <summary>
        /// Assigned only by SetService; until then it is null, and Apply, ContinueOveruse and
        /// RefreshFromServer throw NullReferenceException.
        /// </summary>
        private ILicenseService service;
        /// <summary>
        /// Once true, every setter that calls EnsureUnlocked throws; only LockLicense and the
        /// private UnlockLicense change it.
        /// </summary>
        private bool locked;
        private bool activeTrial;
        /// <summary>
        /// May be null; IsModeAllowed then treats no mode as allowed.
        /// </summary>
        private List<LicenseStatusMode> allowedModes;
        private bool applied;
        private DateTime buildDate;
        private bool canContinueOveruse;
        private int daysRunInTrial;
        /// <summary>
        /// Three separate modes are kept: IsOK compares attempted against entitled, while
        /// IsModeAllowed and the LicenseExtensions tests use the effective mode.
        /// </summary>
        private LicenseStatusMode entitledMode;
        private LicenseStatusMode effectiveMode;
        private LicenseStatusMode attemptedMode;
        private ExceptionBundle exceptionBundle;
        private DateTime expirationDate;
        /// <summary>
        /// Nullable, unlike the other dates, so a missing stop date is distinct from
        /// DateTime.MinValue.
        /// </summary>
        private DateTime? stopDate;
        private string id;
        private DateTime installDate;
        private InvalidReason invalidReason;
        private bool isSubscription;
        private DateTime issueDate;
        private int licenseCount;
        private string licenseKeyCode;
        private string machineId;
        private DateTime maintenanceGoodThrough;
        private string maintenanceMessage;
        private string maintenanceUrl;
        private string messageForUser;
        private string overuseMessage;
        private string overuseOverrideKey;
        private string programVersion;
        private bool serverCheckPending;
        private bool simulatorEnabled;
        private EntitlementSource source;
        private bool subscriptionNeedsServerCheck;
        private DateTime subscriptionRenewalDate;
        private SubscriptionStatus subscriptionStatus;
        private int trialDaysRemaining;
        private string email;
        private DateTime trialExpirationDate;
        private bool trialExpired;
        private int trialRunCount;
        private string username;
        private string[] debugInfo;

        /// <summary>
        /// Leaves the instance unlocked with default values, so every setter works until
        /// LockLicense is called.
        /// </summary>
        public RemoteLicense() { }

        /// <summary>
        /// Order matters: the guarded setters all run before LockLicense at the end, and moving the
        /// lock earlier would make the remaining assignments throw. Email is not among the copied
        /// values, so it stays null here. DebugInfo goes through its setter, which calls Clone, so
        /// a null DebugInfo on the source throws at that point.
        /// </summary>
        public RemoteLicense(EditorManager license)
        {
            this.AllowedModes = license.AllowedModes;
            this.EffectiveMode = license.EffectiveMode;
            this.Applied = license.Applied;
            this.AttemptedMode = license.AttemptedMode;
            this.BuildDate = license.BuildDate;
            this.CanContinueOveruse = license.CanContinueOveruse;
            this.DaysRunInTrial = license.DaysRunInTrial;
            this.EntitledMode = license.EntitledMode;
            this.ExceptionBundle = license.ExceptionBundle;
            this.ExpirationDate = license.ExpirationDate;
            this.ID = license.ID;
            this.InstallDate = license.InstallDate;
            this.InvalidReason = license.InvalidReason;
            this.IsSubscription = license.IsSubscription;
            this.IssueDate = license.IssueDate;
            this.LicenseCount = license.LicenseCount;
            this.LicenseKeyCode = license.LicenseKeyCode;
            this.MachineID = license.MachineID;
            this.MaintenanceGoodThrough = license.MaintenanceGoodThrough;
            this.MaintenanceMessage = license.MaintenanceMessage;
            this.MaintenanceURL = license.MaintenanceURL;
            this.MessageForUser = license.MessageForUser;
            this.OveruseMessage = license.OveruseMessage;
            this.OveruseOverrideKey = license.OveruseOverrideKey;
            this.ProgramVersion = license.ProgramVersion;
            this.ServerCheckPending = license.ServerCheckPending;
            this.SimulatorEnabled = license.SimulatorEnabled;
            this.Source = license.Source;
            this.SubscriptionNeedsServerCheck = license.SubscriptionNeedsServerCheck;
            this.SubscriptionRenewalDate = license.SubscriptionRenewalDate;
            this.SubscriptionStatus = license.SubscriptionStatus;
            this.ActiveTrial = license.ActiveTrial;
            this.TrialDaysRemaining = license.TrialDaysRemaining;
            this.TrialExpirationDate = license.TrialExpirationDate;
            this.StopDate = license.StopDate;
            this.TrialExpired = license.TrialExpired;
            this.TrialRunCount = license.TrialRunCount;
            this.Username = license.Username;
            this.DebugInfo = license.DebugInfo;
            this.LockLicense();
        }

        /// <summary>
        /// Public and one-way from outside the class, because the only unlock method is private.
        /// </summary>
        public void LockLicense() => this.locked = true;

        private void UnlockLicense() => this.locked = false;

        /// <summary>
        /// Called at the top of each guarded setter before the assignment, so a locked instance is
        /// left unchanged when it throws.
        /// </summary>
        private void EnsureUnlocked()
        {
            if (this.locked)
                throw new Exception(ViewTree.PublishGroup(60331));
        }

        /// <summary>
        /// True only for the Bundle or KeyCode sources; any other EntitlementSource counts as
        /// unregistered.
        /// </summary>
        public bool Registered
        {
            get => this.Source == EntitlementSource.Bundle || this.Source == EntitlementSource.KeyCode;
        }

        public bool Entitled => this.IsModeAllowed();

        /// <summary>
        /// Both conditions must hold. Example: attempted Professional and entitled Professional,
        /// but effective Standard with AllowedModes holding only Professional, gives Entitled false
        /// and so IsOK false.
        /// </summary>
        public bool IsOK => this.AttemptedMode == this.EntitledMode && this.Entitled;

        public bool ActiveTrial
        {
            get => this.activeTrial;
            set
            {
                this.EnsureUnlocked();
                this.activeTrial = value;
            }
        }

        /// <summary>
        /// Not guarded, so it stays writable after locking; the list is stored by reference, so
        /// later changes to the assigned list show up here.
        /// </summary>
        public List<LicenseStatusMode> AllowedModes
        {
            get => this.allowedModes;
            set => this.allowedModes = value;
        }

        public bool Applied
        {
            get => this.applied;
            set
            {
                this.EnsureUnlocked();
                this.applied = value;
            }
        }

        public DateTime BuildDate
        {
            get => this.buildDate;
            set
            {
                this.EnsureUnlocked();
                this.buildDate = value;
            }
        }

        /// <summary>
        /// Like several other properties, this setter skips EnsureUnlocked and can still be changed
        /// on a locked instance.
        /// </summary>
        public bool CanContinueOveruse
        {
            get => this.canContinueOveruse;
            set => this.canContinueOveruse = value;
        }

        public int DaysRunInTrial
        {
            get => this.daysRunInTrial;
            set
            {
                this.EnsureUnlocked();
                this.daysRunInTrial = value;
            }
        }

        public LicenseStatusMode EntitledMode
        {
            get => this.entitledMode;
            set
            {
                this.EnsureUnlocked();
                this.entitledMode = value;
            }
        }

        public LicenseStatusMode EffectiveMode
        {
            get => this.effectiveMode;
            set
            {
                this.EnsureUnlocked();
                this.effectiveMode = value;
            }
        }

        public LicenseStatusMode AttemptedMode
        {
            get => this.attemptedMode;
            set
            {
                this.EnsureUnlocked();
                this.attemptedMode = value;
            }
        }

        public ExceptionBundle ExceptionBundle
        {
            get => this.exceptionBundle;
            set => this.exceptionBundle = value;
        }

        public DateTime ExpirationDate
        {
            get => this.expirationDate;
            set => this.expirationDate = value;
        }

        public DateTime? StopDate
        {
            get => this.stopDate;
            set
            {
                this.EnsureUnlocked();
                this.stopDate = value;
            }
        }

        public string ID
        {
            get => this.id;
            set
            {
                this.EnsureUnlocked();
                this.id = value;
            }
        }

        public DateTime InstallDate
        {
            get => this.installDate;
            set
            {
                this.EnsureUnlocked();
                this.installDate = value;
            }
        }

        public InvalidReason InvalidReason
        {
            get => this.invalidReason;
            set
            {
                this.EnsureUnlocked();
                this.invalidReason = value;
            }
        }

        /// <summary>
        /// When true, LicenseExtensions.IsMaintenanceActive returns true regardless of
        /// MaintenanceGoodThrough.
        /// </summary>
        public bool IsSubscription
        {
            get => this.isSubscription;
            set
            {
                this.EnsureUnlocked();
                this.isSubscription = value;
            }
        }

        public DateTime IssueDate
        {
            get => this.issueDate;
            set => this.issueDate = value;
        }

        public int LicenseCount
        {
            get => this.licenseCount;
            set => this.licenseCount = value;
        }

        public string LicenseCountString => this.LicenseCount.ToString();

        public string LicenseKeyCode
        {
            get => this.licenseKeyCode;
            set
            {
                this.EnsureUnlocked();
                this.licenseKeyCode = value;
            }
        }

        public string MachineID
        {
            get => this.machineId;
            set
            {
                this.EnsureUnlocked();
                this.machineId = value;
            }
        }

        /// <summary>
        /// Read by LicenseExtensions.IsMaintenanceActive for its date test, so changing it changes
        /// IsMaintenanceActive and IsCloudConnectEnabled.
        /// </summary>
        public DateTime MaintenanceGoodThrough
        {
            get => this.maintenanceGoodThrough;
            set
            {
                this.EnsureUnlocked();
                this.maintenanceGoodThrough = value;
            }
        }

        public string MaintenanceMessage
        {
            get => this.maintenanceMessage;
            set => this.maintenanceMessage = value;
        }

        public string MaintenanceURL
        {
            get => this.maintenanceUrl;
            set => this.maintenanceUrl = value;
        }

        public string MessageForUser
        {
            get => this.messageForUser;
            set
            {
                this.EnsureUnlocked();
                this.messageForUser = value;
            }
        }

        public string OveruseMessage
        {
            get => this.overuseMessage;
            set => this.overuseMessage = value;
        }

        public string OveruseOverrideKey
        {
            get => this.overuseOverrideKey;
            set => this.overuseOverrideKey = value;
        }

        public string ProgramVersion
        {
            get => this.programVersion;
            set
            {
                this.EnsureUnlocked();
                this.programVersion = value;
            }
        }

        public bool ServerCheckPending
        {
            get => this.serverCheckPending;
            set => this.serverCheckPending = value;
        }

        public bool SimulatorEnabled
        {
            get => this.simulatorEnabled;
            set => this.simulatorEnabled = value;
        }

        /// <summary>
        /// Drives Registered; the guard keeps a locked snapshot from changing its registration
        /// state.
        /// </summary>
        public EntitlementSource Source
        {
            get => this.source;
            set
            {
                this.EnsureUnlocked();
                this.source = value;
            }
        }

        public bool SubscriptionNeedsServerCheck
        {
            get => this.subscriptionNeedsServerCheck;
            set => this.subscriptionNeedsServerCheck = value;
        }

        public DateTime SubscriptionRenewalDate
        {
            get => this.subscriptionRenewalDate;
            set => this.subscriptionRenewalDate = value;
        }

        public SubscriptionStatus SubscriptionStatus
        {
            get => this.subscriptionStatus;
            set => this.subscriptionStatus = value;
        }

        public int TrialDaysRemaining
        {
            get => this.trialDaysRemaining;
            set
            {
                this.EnsureUnlocked();
                this.trialDaysRemaining = value;
            }
        }

        public string Email
        {
            get => this.email;
            set
            {
                this.EnsureUnlocked();
                this.email = value;
            }
        }

        public DateTime TrialExpirationDate
        {
            get => this.trialExpirationDate;
            set
            {
                this.EnsureUnlocked();
                this.trialExpirationDate = value;
            }
        }

        public bool TrialExpired
        {
            get => this.trialExpired;
            set
            {
                this.EnsureUnlocked();
                this.trialExpired = value;
            }
        }

        public int TrialRunCount
        {
            get => this.trialRunCount;
            set
            {
                this.EnsureUnlocked();
                this.trialRunCount = value;
            }
        }

        public string Username
        {
            get => this.username;
            set
            {
                this.EnsureUnlocked();
                this.username = value;
            }
        }

        /// <summary>
        /// Passes only the ID and the requested mode to the service; this method changes none of
        /// this object's fields, including EffectiveMode.
        /// </summary>
        public void Apply(LicenseStatusMode effectiveMode)
        {
            this.service.ApplyLicense(this.ID, effectiveMode);
        }

        public void ContinueOveruse() => this.service.ContinueOveruse(this.ID);

        /// <summary>
        /// The detailed argument is ignored, and the stored array itself is returned rather than a
        /// copy.
        /// </summary>
        public string[] GetDebugInfo(bool detailed = true) => this.DebugInfo;

        public string[] DebugInfo
        {
            get => this.debugInfo;
            // Clones the incoming array, passes the clone to ContextTable.PublishGroup and stores
            // that result; a null value throws at Clone.
            set => this.debugInfo = ContextTable.PublishGroup(value.Clone());
        }

        public bool HasServerFlag(string FlagName) => throw new InvalidOperationException();

        public string ServerValue(string ParamName) => throw new InvalidOperationException();

        /// <summary>
        /// Like Apply, this only calls the service with the ID; it does not itself update any field
        /// here.
        /// </summary>
        public void RefreshFromServer() => this.service.RefreshFromServer(this.ID);

        /// <summary>
        /// Checks EffectiveMode, not EntitledMode or AttemptedMode, against the list; a null list
        /// gives false instead of throwing.
        /// </summary>
        public bool IsModeAllowed()
        {
            return this.AllowedModes != null && this.AllowedModes.Contains(this.EffectiveMode);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Must run before Apply, ContinueOveruse or RefreshFromServer. The lock does not block it,
        /// so a later call can replace the service.
        /// </summary>
        public void SetService(ILicenseService service) => this.service = service;

        /// <summary>
        /// These wrappers supply the mode tests that LicenseExtensions.IsCloudConnectEnabled calls
        /// back into, so the two classes depend on each other for that check.
        /// </summary>
        public bool IsFreeMode() => LicenseExtensions.IsFree(this);

        public bool IsStdMode() => LicenseExtensions.IsStandard(this);

        public bool IsProMode() => LicenseExtensions.IsPro(this);

        public bool IsCloudConnectEnabled() => LicenseExtensions.IsCloudConnectEnabled(this);

        public bool IsMaintenanceActive() => LicenseExtensions.IsMaintenanceActive(this);

        /// <summary>
        /// Lets an EditorManager be used wherever a RemoteLicense is expected; each conversion
        /// builds a new, already locked instance.
        /// </summary>
        public static implicit operator RemoteLicense(EditorManager license) => new RemoteLicense(license);

        public static implicit operator EditorManager(RemoteLicense license) => null;
    }
}
