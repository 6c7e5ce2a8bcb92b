/*
 * Works out a license record from one of four sources: a signed server bundle, a typed key code, a
 * trial record, or none at all. It then decides which of the Free, Standard and Professional modes
 * may run. UnregisterPlugin reads stored state and tries the sources in that order, while
 * UncheckPane and QuoteBookmark feed in a server bundle or a typed key. Each path ends in SetValid
 * or SetInvalid, which fill the entitled mode, allowed modes and reason, then call
 * InitializeDetails. A host then calls ListDevice or SelectMenuItem to settle the effective mode
 * and save state; ListDevice also locks the record and schedules re-checks. Server refreshes build
 * a new instance and hand it to the shared license state instead of changing this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Seldevel.Licensing;
using Seldevel.ExceptionManagement;
using Seldevel.Common;
using Remoting;
using Utils;

namespace CoreLib
{
    [HasSurrogateType(typeof(RemoteLicense))]
    public partial class EditorManager : ILicense, IDisposable
    {
        #region Static Helpers
        /// <summary>
        /// Checks a key string without touching any instance. The key is parsed, then rejected if
        /// it does not parse, if its product is neither Standard nor Pro, or if its ExpirationDate
        /// lies more than one day in the past. The parsed key is always returned through the out
        /// parameter, even when it is rejected. For example, an ExpirationDate 20 hours ago gives
        /// 0.83 days and passes, while one two days ago gives about 2 and fails.
        /// </summary>
        public static bool ResolveBitmap(string keyString, out DockingPaneCollection key, out string errorMessage)
        {
            bool retVal = true;
            errorMessage = string.Empty;

            // The false argument is the same one every Parse call here passes.
            DockingPaneCollection cKey = DockingPaneCollection.Parse(keyString, false);
            if (!cKey.IsValid)
            {
                errorMessage = ViewTree.PublishGroup(61006);
                retVal = false;
            }
            else if (cKey.Product == DockingPaneCollection.CommandToken.Standard || cKey.Product == DockingPaneCollection.CommandToken.Pro)
            {
                if (cKey.ExpirationDate.HasValue)
                {
                    // Only a date already past by more than a day fails; a future ExpirationDate
                    // gives a negative span and passes.
                    TimeSpan spanSinceIssued = DateTime.UtcNow - cKey.ExpirationDate.Value;
                    if (spanSinceIssued.TotalDays > 1)
                    {
                        // The message is the looked-up text followed by the expiry date, formatted
                        // with a format string that is also looked up.
                        errorMessage = ViewTree.PublishGroup(61119) + cKey.ExpirationDate.Value.ToString(ViewTree.PublishGroup(61182));
                        retVal = false;
                    }
                }
            }
            else
            {
                errorMessage = ViewTree.PublishGroup(60556);
                retVal = false;
            }

            // The key is assigned on every path, so a caller can read StatusMessage or Product
            // even when false is returned.
            key = cKey;
            return retVal;
        }

        #endregion Static Helpers

        #region Variable Declarations
        /// <summary>
        /// Shared license state, supplied through the constructor. It stores the key and bundle,
        /// runs the scheduler, and receives refreshed licenses through ApplyLicense and
        /// GenerateServer.
        /// </summary>
        private BookmarkLoader mLicenseState;
        /// <summary>
        /// Bundle currently applied. Null until ValidateBundle runs, and most bundle-backed
        /// properties fall back to a default while it is null.
        /// </summary>
        private ProjectManager mBundle;
        private string sBundle;

        /// <summary>
        /// Set by ValidateBundle only for a bad signature or a failed machine, version or key
        /// match. It lets ApplyBundle grant a provisional license and ask the server for a fresh
        /// bundle.
        /// </summary>
        private bool checkBundleOverride;

        private string mID;
        /// <summary>
        /// When true, EnsureUnlocked makes every guarded setter throw. SetValid and ListDevice set
        /// it; SetInvalid, SetValid and GenerateServer clear it before writing.
        /// </summary>
        private bool mLocked;
        private bool mServerCheckPending = false;
        private ExceptionBundle mException;
        private bool mApplied;
        private string customApplicationConfigString;
        private SubscriptionStatus mSubscriptionStatus;

        // credits and license
        private List<LicenseStatusMode> mAllowedModes;
        private EntitlementSource mSource = EntitlementSource.None;
        private LicenseStatusMode mEntitledMode;
        private LicenseStatusMode mEffectiveMode;
        private LicenseStatusMode mAttemptedMode;
        private string mKeyString;
        private DateTime mMaintenanceGoodThrough;
        private InvalidReason mValidationResult;

        private bool mTrial;
        private bool mTrialExpired;
        private int mTrialDaysRemaining;
        private int mDaysRunInTrial;
        private DateTime mTrialExpirationDate;
        private int mTrialRunCount;
        private DateTime mInstallDate;

        private string mUsername;
        private string mEmail;
        private string mMachineID;
        private string mSoftwareVersion;
        private DateTime mBuildDate;
        #endregion Variable Declarations

        #region Constructor
        /// <summary>
        /// The constructor leaves the record unlocked with a fresh GUID as its ID, so a newly built
        /// instance can be filled by ApplyBundle or UnregisterPlugin straight away.
        /// </summary>
        public EditorManager(BookmarkLoader state)
        {
            this.mID = Guid.NewGuid().ToString();
            this.mLicenseState = state;
            // Passes the new instance to the license state at construction time, so even the
            // temporary instances built during a server refresh are handed over.
            this.mLicenseState.DisposeProcess(this);

            // Machine ID and version come from the running product. ValidateBundle compares a
            // bundle against the same two values.
            this.mMachineID = FileInvoker.ProductInfo.NavigateControl;
            this.mSoftwareVersion = FileInvoker.PublishGroup.FullVersion;
        }
        #endregion Constructor

        #region Property Accessors
        public string ID
        {
            get { return this.mID; }
            set {
                this.EnsureUnlocked();
                this.mID = value;
            }
        }

        public bool ServerCheckPending
        {
            get { return this.mServerCheckPending; }
            set { this.mServerCheckPending = value; }
        }

        public ExceptionBundle ExceptionBundle
        {
            get { return this.mException; }
            set { this.mException = value; }
        }

        public bool Applied
        {
            get { return this.mApplied; }
            set {
                this.EnsureUnlocked();
                this.mApplied = value; }
        }

        public string MessageForUser
        {
            get { return this.customApplicationConfigString; }
            set {
                this.EnsureUnlocked();
                this.customApplicationConfigString = value; }
        }

        public SubscriptionStatus SubscriptionStatus
        {
            get { return this.mSubscriptionStatus; }
            set { this.mSubscriptionStatus = value; }
        }

        /// <summary>
        /// True only when the mode that was asked for is the one granted and the effective mode is
        /// in the allowed list. For example, a Pro request against a key entitled to Standard gives
        /// false.
        /// </summary>
        public bool IsOK
        {
            get { return this.AttemptedMode == this.EntitledMode && this.Entitled; }
        }

        // new stuff
        public List<LicenseStatusMode> AllowedModes
        {
            get { return this.mAllowedModes; }
            set { this.mAllowedModes = value; }
        }

        public EntitlementSource Source
        {
            get { return this.mSource; }
            set {
                this.EnsureUnlocked();
                this.mSource = value; }
        }

        public LicenseStatusMode EntitledMode
        {
            get { return this.mEntitledMode; }
            set {
                this.EnsureUnlocked();
                this.mEntitledMode = value; }
        }
        
        public LicenseStatusMode EffectiveMode
        {
            get { return this.mEffectiveMode; }
            set {
                this.EnsureUnlocked();
                this.mEffectiveMode = value; }
        }

        public LicenseStatusMode AttemptedMode
        {
            get { return this.mAttemptedMode; }
            set {
                this.EnsureUnlocked();
                this.mAttemptedMode = value; }
        }

        public string LicenseKeyCode
        {
            get { return this.mKeyString; }
            set {
                this.EnsureUnlocked();
                this.mKeyString = value; }
        }

        public DateTime MaintenanceGoodThrough
        {
            get { return this.mMaintenanceGoodThrough; }
            set {
                this.EnsureUnlocked();
                this.mMaintenanceGoodThrough = value; }
        }

        public InvalidReason InvalidReason
        {
            get { return this.mValidationResult; }
            set {
                this.EnsureUnlocked();
                this.mValidationResult = value; }
        }

        /// <summary>
        /// Same as AllocateFile: whether EffectiveMode is in AllowedModes.
        /// </summary>
        public bool Entitled
        {
            get { return AllocateFile(); }
        }

        /// <summary>
        /// A trial or no source counts as unregistered; only a bundle or a key code counts as
        /// registered.
        /// </summary>
        public bool Registered
        {
            get { return this.Source == EntitlementSource.Bundle
                || this.Source == EntitlementSource.KeyCode; }
        }

        public DateTime IssueDate
        {
            // MinValue stands for "no bundle" here and in ExpirationDate, so ToString prints that
            // date when nothing is loaded.
            get { return this.mBundle == null ? DateTime.MinValue : this.mBundle.RequestIssuedTime; }
        }

        public Nullable<DateTime> StopDate
        {
            get { return this.mBundle?.StopDate; }
            // Read-only in practice: assigning throws, because the value comes only from the
            // bundle.
            set { throw new Exception(ViewTree.PublishGroup(60439)); }
        }

        public DateTime ExpirationDate
        {
            get { return this.mBundle == null ? DateTime.MinValue : this.mBundle.Expiration; }
        }

        public bool ActiveTrial
        {
            get { return this.mTrial; }
            set {
                this.EnsureUnlocked();
                this.mTrial = value; }
        }

        public bool TrialExpired
        {
            get { return this.mTrialExpired; }
            set {
                this.EnsureUnlocked();
                this.mTrialExpired = value; }
        }
        
        public int TrialDaysRemaining
        {
            get { return this.mTrialDaysRemaining; }
            set {
                this.EnsureUnlocked();
                this.mTrialDaysRemaining = value; }
        }

        public int DaysRunInTrial
        {
            get { return this.mDaysRunInTrial; }
            set {
                this.EnsureUnlocked();
                this.mDaysRunInTrial = value; }
        }

        public DateTime TrialExpirationDate
        {
            get { return this.mTrialExpirationDate; }
            set {
                this.EnsureUnlocked();
                this.mTrialExpirationDate = value; }
        }

        public int TrialRunCount
        {
            get { return this.mTrialRunCount; }
            set {
                this.EnsureUnlocked();
                this.mTrialRunCount = value; }
        }

        public DateTime InstallDate
        {
            get { return this.mInstallDate; }
            set {
                this.EnsureUnlocked();
                this.mInstallDate = value; }
        }

        public string Username
        {
            get { return this.mUsername; }
            set {
                this.EnsureUnlocked();
                this.mUsername = value; }
        }

        public string Email
        {
            get { return this.mEmail; }
            set {
                this.EnsureUnlocked();
                this.mEmail = value; }
        }

        public int LicenseCount
        {
            get { return this.mBundle == null ? 0 : this.mBundle.LicenseCount; }
            // Assigning throws for the same reason as StopDate: the count comes only from the
            // bundle.
            set { throw new Exception(ViewTree.PublishGroup(60480)); }
        }

        public string LicenseCountString
        {
            get { return this.LicenseCount.ToString(); }
        }

        public string MachineID
        {
            get { return this.mMachineID; }
            set {
                this.EnsureUnlocked();
                this.mMachineID = value; }
        }

        public string ProgramVersion
        {
            get { return this.mSoftwareVersion; }
            set {
                this.EnsureUnlocked();
                this.mSoftwareVersion = value; }
        }

        public bool HasServerFlag(string FlagName)
        {
            // Without a bundle every flag reads as absent and every server value as empty.
            return this.mBundle == null ? 
                false : this.mBundle.Flags.Contains(FlagName);
        }

        public string ServerValue(string ParamName)
        {
            return this.mBundle == null ?
                string.Empty : this.mBundle.AllocateFile(ParamName);
        }

        public bool SimulatorEnabled
        {
            get
            {
                // True only when the bundle lists a particular group; no bundle, or no groups,
                // gives false.
                return this.mBundle != null ?
                    (this.mBundle.Groups != null && this.mBundle.Groups.Contains(ViewTree.PublishGroup(60531))) : false;
            }
        }

        /// <summary>
        /// This and the following bundle-backed properties ignore writes through their empty
        /// setters and always read from the current bundle.
        /// </summary>
        public string OveruseOverrideKey
        {
            get => this.mBundle?.OveruseOverride;
            set { }
        }

        public string OveruseMessage
        {
            get => this.mBundle != null ? this.mBundle.OveruseMessage : string.Empty;
            set { }
        }

        public bool CanContinueOveruse
        {
            get => this.mBundle != null && this.mBundle.CanOveruseOverride;
            set { }
        }

        public string MaintenanceMessage
        {
            get => this.mBundle != null ? this.mBundle.MaintenanceMessage : string.Empty;
            set { }
        }

        public string MaintenanceURL
        {
            get
            {
                // The URL is returned only when PcitureFactory.PublishGroup accepts it; otherwise
                // an empty string comes back, as it does without a bundle.
                return this.mBundle != null && PcitureFactory.PublishGroup(this.mBundle.MaintenanceUrl, SymbolToken.colorInstance) ?
                    this.mBundle.MaintenanceUrl.OriginalString : string.Empty;
            }
            set { }
        }

        public bool IsSubscription
        {
            get => this.mBundle != null ? this.mBundle.IsSubscription : false;
            set { }
        }

        public DateTime SubscriptionRenewalDate
        {
            get => this.mBundle != null ? this.mBundle.SubRenew : DateTime.MinValue;
            set { }
        }

        public bool SubscriptionNeedsServerCheck
        {
            // Decided by comparing the subscription renewal date with the current UTC time through
            // FileStack.PublishGroup. With no bundle the answer is false.
            get => this.mBundle != null ? FileStack.PublishGroup(this.mBundle.SubRenew, DateTime.UtcNow) : false;
            set { }
        }

        public bool DisableDatabase
        {
            get
            {
                // True only for a Pro or Standard effective mode whose maintenance is active, as
                // judged by LicenseExtensions.
                return (this.IsProMode() || this.IsStdMode()) &&
                    this.IsMaintenanceActive();
            }
            set { }
        }

        public DateTime BuildDate 
        { 
            get => this.mBuildDate;
            set
            {
                this.EnsureUnlocked();
                this.mBuildDate = value;
            }
        }
        #endregion Property Accessors

        #region Public Methods
        /// <summary>
        /// Calculate license details based on a bundle retrieved from the server
        /// </summary>
        public void UncheckPane(ProjectManager newBundle, string bundleSerialization, string resetUsername)
        {
            // When the bundle did not come fresh from the server, server checks are skipped inside
            // ApplyBundle, which allows the provisional Bundle Override. A fresh bundle never
            // triggers another refresh.
            this.ApplyBundle(newBundle, bundleSerialization, false, !newBundle.FreshFromServer);

            // ApplyBundle may finish in SetValid, which locks the record. The username is then
            // written inside a temporary unlock, and the lock is restored in finally even if the
            // setter throws.
            if (this.mLocked)
            {
                this.UnlockLicense();
                try { this.Username = resetUsername; }
                finally { this.LockLicense(); }
            }
            else
            {
                this.Username = resetUsername;
            }
        }

        /// <summary>
        /// Calculate license details based on a key string
        /// </summary>
        public void QuoteBookmark(string keyString, string username)
        {
            // Normalises the key before parsing. For example, " abcd-efgh " becomes "ABCD-EFGH".
            keyString = keyString.Trim().ToUpper();
            this.Username = username;

            DockingPaneCollection key = DockingPaneCollection.Parse(keyString, false);
            if (!key.IsValid)
            {
                // An unparseable or wrong-product key is marked invalid directly, without going
                // through ValidateManualKey, so Source and LicenseKeyCode keep their earlier
                // values.
                this.SetInvalid(InvalidReason.InvalidKeyString, key.StatusMessage);
            }
            else if (key.Product != DockingPaneCollection.CommandToken.Standard 
                && key.Product != DockingPaneCollection.CommandToken.Pro)
            {
                this.SetInvalid(InvalidReason.WrongProduct, ViewTree.PublishGroup(60556));
            }
            else
            {
                this.ValidateManualKey(key, username);
            }
        }

        /// <summary>
        /// Calculate license details based on the app state
        /// </summary>
        public void UnregisterPlugin()
        {
            // read app state
            this.mLicenseState.ProcessView();
            // ProcessView is called first so that the stored key, bundle and trial records read
            // below are current.
            FunctionQueue state = this.mLicenseState.QuoteBookmark;

            ProjectManager bundle = EmulatorScope.colorInstance;

            ActivityEditor trial = this.mLicenseState.DisableDatabase;

            // Refreshed from the running product on every recalculation, so a record carried over
            // keeps no stale machine ID.
            this.mMachineID = FileInvoker.ProductInfo.NavigateControl;

            // check the credits bundle
            if (state.NavigateControl)
            {
                // A stored bundle is only looked for when the stored state says so. It is rebuilt
                // from the saved serialized bundle.
                bundle = ProjectManager.SearchBookmark(state.PluginKey, EditorManager.colorInstance, false);
                if (state.UnregisterPlugin && bundle != null)
                {
                    // When both a key and a bundle are stored, the pair is tested with
                    // EditorStack.PublishGroup, the same test ValidateBundle uses to raise its
                    // mismatch reasons. If the test holds, the saved bundle is cleared from state
                    // and dropped here.
                    if (EditorStack.PublishGroup(state.LicenseKey, bundle.LicenseKey))
                    {
                        state.PluginKey = string.Empty;
                        bundle = EmulatorScope.colorInstance;
                    }
                }
            }

            // okay, we have a valid credits bundle
            // but has it been tampered with?
            if (bundle != null)
            {
                this.Source = EntitlementSource.Bundle;
                // A stored bundle takes priority over key, trial and free. Key matching is
                // performed against the bundle's own key, but server checks are skipped, so a
                // bundle that fails its match can still get a provisional grant and a background
                // refresh.
                this.ApplyBundle(bundle, bundle.LicenseKey, false, true);
                return;
            }

            if (state.UnregisterPlugin)
            {
                this.Source = EntitlementSource.KeyCode;

                DockingPaneCollection key = DockingPaneCollection.Parse(state.LicenseKey, false);
                // ValidateManualKey sets Source, key code and mode again, and ends in SetValid or
                // SetInvalid.
                this.ValidateManualKey(key, state.Username);

                // check to see if we need to go through server checks
                if (this.InvalidReason != InvalidReason.InvalidKeyString)
                {
                    this.ServerCheckPending = true;
                    this.mLicenseState.SaveTextFile(state.LicenseKey, state.Username, state.Email);
                }
            }
            else if (trial != null)
            {
                trial.QuoteBookmark(); // expire any old trials
                // Trial fields are copied before validity is decided, so the expired and active
                // flags match the record.
                this.ApplyTrial(trial);

                this.Source = EntitlementSource.Trial;
                if (trial.AllocateFile)
                {
                    this.SetInvalid(InvalidReason.TrialExpired, PackageScope.colorInstance);
                }
                else
                {
                    // An unexpired trial grants Professional.
                    this.SetValid(LicenseStatusMode.Professional, false);
                }
            }
            else
            {
                this.Source = EntitlementSource.None;
                // With no bundle, key or trial, the record settles on Free and counts as valid.
                this.SetValid(LicenseStatusMode.Free, false);
            }
        }

        /// <summary>
        /// Causes the app to set a timer to recalculate the license when it expires
        /// </summary>
        void ScheduleExpirationChecks() 
        {
            // Free mode has nothing to expire, so no timers are set.
            if (this.EffectiveMode == LicenseStatusMode.Free)
            {
                return;
            }

            // Called before any new timers are added, the same call ListDevice makes when it stops
            // polling.
            this.mLicenseState.Scheduler.FindXmlFile();

            //determine license expiration
            DateTime licenseExpDt;

            // For a bundle, licenseExpDt holds the date chosen so far. Each later candidate (stop
            // date, maintenance, expiration) is compared against it through a helper and, when
            // chosen, scheduled as a RevalidateLicense timer.
            if (this.Source == EntitlementSource.Bundle)
            {
                if (!string.IsNullOrEmpty(this.mBundle.SessionID)
                    && this.mBundle.SessionTimeoutMinutes != null)
                {
                    // Session timer in local time, because DateTime.Now is used.
                    // RefreshSessionAsync sets the same labelled timer again when the server sends
                    // a new timeout.
                    this.mLicenseState.Scheduler.NavigateControl(DateTime.Now.AddMinutes(this.mBundle.SessionTimeoutMinutes.Value), this.OnSessionTimeout, ViewTree.PublishGroup(60621));
                }
                licenseExpDt = DateTime.MinValue;

                if (this.mBundle.IsSubscription)
                {
                    // The renewal date goes through the state's DeleteBitmap before scheduling, as
                    // the maintenance and expiration dates below do. The stop date is scheduled as
                    // stored.
                    licenseExpDt = this.mLicenseState.DeleteBitmap(this.mBundle.SubRenew);
                    this.mLicenseState.Scheduler.NavigateControl(licenseExpDt, this.OnSubscriptionRenewal, ViewTree.PublishGroup(60654));
                }

                if (this.mBundle.StopDate.HasValue)
                {
                    if (FileStack.PublishGroup(this.mBundle.StopDate.Value, licenseExpDt))
                    {
                        licenseExpDt = this.mBundle.StopDate.Value;
                        this.mLicenseState.Scheduler.NavigateControl(this.mBundle.StopDate.Value, this.RevalidateLicense, ViewTree.PublishGroup(60689));
                    }
                } 

                if (RegistryType.PublishGroup(this.mBundle.MaintenanceExpiration, DateTime.UtcNow)
                    && FileStack.PublishGroup(this.mBundle.MaintenanceExpiration, licenseExpDt))
                {
                    licenseExpDt = this.mLicenseState.DeleteBitmap(this.mBundle.MaintenanceExpiration);
                    this.mLicenseState.Scheduler.NavigateControl(licenseExpDt, this.RevalidateLicense, ViewTree.PublishGroup(60706));
                }

                // The expiration date is also scheduled when licenseExpDt is compared with
                // MinValue through MethodEditor.PublishGroup, which covers the case where no
                // earlier candidate was chosen.
                if (FileStack.PublishGroup(this.mBundle.Expiration, licenseExpDt) 
                    || MethodEditor.PublishGroup(licenseExpDt, DateTime.MinValue))
                {
                    licenseExpDt = this.mLicenseState.DeleteBitmap(this.mBundle.Expiration);
                    this.mLicenseState.Scheduler.NavigateControl(licenseExpDt, this.RevalidateLicense, ViewTree.PublishGroup(60749));
                }
            }
            else
            {
                if (this.Source == EntitlementSource.KeyCode)
                {
                    DockingPaneCollection key = DockingPaneCollection.Parse(this.LicenseKeyCode, false);
                    // A key with an expiry date and this distribution method is a temporary key,
                    // and its expiry gets a timer. Otherwise the maintenance date, if any, gets
                    // one. A key with neither gets no timer.
                    if (key.ExpirationDate.HasValue
                        && key.DistMethod == DockingPaneCollection.DialogConverter.nameAvailable)
                    {
                        // this is a temp key
                        DateTime expDt = this.mLicenseState.DeleteBitmap(key.ExpirationDate.Value);
                        this.mLicenseState.Scheduler.NavigateControl(expDt, this.RevalidateLicense, ViewTree.PublishGroup(60776));
                    }
                    else if (key.UpdatesExpirationDate.HasValue)
                    {
                        DateTime expDt = this.mLicenseState.DeleteBitmap(key.UpdatesExpirationDate.Value);
                        this.mLicenseState.Scheduler.NavigateControl(expDt, this.RevalidateLicense, ViewTree.PublishGroup(60819));                        
                    }
                }
                else if (this.Source == EntitlementSource.Trial)
                {
                    // A trial is re-checked at the trial record's QuoteDrive date, the same value
                    // ApplyTrial stores as TrialExpirationDate.
                    this.mLicenseState.Scheduler.NavigateControl(this.mLicenseState.DisableDatabase.QuoteDrive, this.RevalidateLicense, ViewTree.PublishGroup(60876));
                }
            }
        }
        void OnSessionTimeout()
        {
            // The task is started and not awaited, so the scheduler callback returns at once.
            // RefreshSessionAsync catches every exception itself.
            Task refreshCredits = this.RefreshSessionAsync(false);
        }

        async Task RefreshSessionAsync(bool Override)
        {
            // Does nothing once there is no bundle, for example when a timer fires after a bundle
            // was dropped.
            if (this.mBundle == null) { return; }

            try
            {
                // After this await the method may continue on a pool thread, because
                // ConfigureAwait(false) is used.
                string encResult = await this.mLicenseState.ListDevice(this.mBundle.SessionID, Override).ConfigureAwait(false);
                if (Override)
                {
                    // With Override set, the bundle's QuoteDrive is called and the reply is not
                    // examined.
                    this.mBundle.QuoteDrive();
                }

                if (!Override)
                {
                    // examine the result from the server
                    Dictionary<string, string> result = Utils.BuilderSetSymbolDictionary.PublishGroup(encResult);
                    string resultMessage;
                    if (result.TryGetValue(ViewTree.PublishGroup(147699), out resultMessage))
                    {
                        // When the status entry holds this particular value, the stored key,
                        // username and email are passed to SaveTextFile. No new session timer is
                        // set after that.
                        if (string.Equals(resultMessage, ViewTree.PublishGroup(147712)))
                        {
                            // server says session invalid - log off automatically
                            this.mLicenseState.SaveTextFile(this.LicenseKeyCode, this.Username, this.Email);
                            return;
                        }
                    }

                    // is there a new session timeout?
                    string sessionTimeout;
                    if (result.TryGetValue(ViewTree.PublishGroup(63377), out sessionTimeout))
                    {
                        float timeoutMinutes;
                        // A timeout that does not parse, or a missing entry, schedules nothing, so
                        // session refreshes stop until something schedules them again.
                        if (float.TryParse(sessionTimeout, out timeoutMinutes))
                        {
                            this.mLicenseState.Scheduler.NavigateControl(DateTime.Now.AddMinutes(timeoutMinutes), this.OnSessionTimeout, ViewTree.PublishGroup(60621));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignore exceptions
            }
        }

        /// <summary>
        /// Re-runs validation through the license state and applies the result only when the
        /// invalid reason changed. For example, None before and SubscriptionExpired after leads to
        /// ApplyLicense; None before and None after changes nothing.
        /// </summary>
        void RevalidateLicense()
        {
            InvalidReason currentReason = this.mLicenseState.GetCurrent().InvalidReason;
            ILicense newCredits = this.mLicenseState.ValidateLicense();
            if (currentReason != newCredits.InvalidReason)
            {
                this.mLicenseState.ApplyLicense(newCredits.ID, newCredits.EffectiveMode);
            }
        }

        /// <summary>
        /// Checks a bundle in a fixed order: signature, overuse, key status, machine/version/key
        /// match, stop time, then subscription or maintenance, then edition. The first failing
        /// stage calls SetInvalid and returns. Only a full pass reaches SetValid with the bundle's
        /// edition.
        /// </summary>
        void ValidateBundle(ProjectManager newBundle, string restModel, bool skipCheckKeyMatch)
        {
            // The bundle is stored before any check, so SetInvalid can take AttemptedMode from its
            // edition and InitializeDetails can read it.
            this.mBundle = newBundle;
            this.sBundle = newBundle.OriginalSerializedBundle;

            this.Source = EntitlementSource.Bundle;
            // Set before validation so that a bundle's own message wins. SetInvalid only fills
            // MessageForUser when it is empty.
            this.MessageForUser = newBundle.Message;

            // bundles have three sections: a fixed header, a data section to be signed and, a signature
            // We serialize just the data section, then sign that serialization with a private key.
            // To verify a bundle, we just need to deserialize it, re-serialize it, and attempt to 
            // verify the re-serialization with our public key. If there's a match, then the bundle
            // hasn't been tampered with, but if some x0rz0r went in and disabled all the copy
            // protection, this function will return false.
            if (!newBundle.ValidSignature)
            {
                this.SetInvalid(InvalidReason.InvalidSignature, PackageScope.colorInstance);
                this.checkBundleOverride = true;
                return;
            }

            // has the user gone over their allocation?
            if ((newBundle.FreshFromServer && newBundle.Overuse) ||
                (newBundle.Overuse && !string.IsNullOrWhiteSpace(newBundle.OveruseMessage)))
            {
                this.SetInvalid(InvalidReason.Overuse, PackageScope.colorInstance);
                return;
            }

            if (!newBundle.KeyOK)
            {
                this.SetInvalid(InvalidReason.KeyNotOK, PackageScope.colorInstance);
                return;
            }

            // Security Check - this will stop users from copying a bundle to a new
            // machine if the bundle was fetched from a server.
            if (!skipCheckKeyMatch)
            {
                if (EditorStack.PublishGroup(newBundle.MachineSpecificID, FileInvoker.ProductInfo.NavigateControl))
                {
                    this.SetInvalid(InvalidReason.MachineIDMismatch, PackageScope.colorInstance);
                }
                if (EditorStack.PublishGroup(newBundle.BuildVersion, FileInvoker.PublishGroup.FullVersion))
                {
                    this.SetInvalid(InvalidReason.VersionMismatch, PackageScope.colorInstance);
                }
                if (EditorStack.PublishGroup(newBundle.LicenseKey, restModel))
                {
                    this.SetInvalid(InvalidReason.KeyCodeMismatch, PackageScope.colorInstance);
                }

                if (newBundle.UnregisterPlugin)
                {
                    this.SetInvalid(InvalidReason.BundleExpired, PackageScope.colorInstance);
                }

                // Any match failure also sets checkBundleOverride, so ApplyBundle may still trust
                // the bundle provisionally and refresh it.
                if (this.InvalidReason != InvalidReason.None)
                {
                    this.checkBundleOverride = true;
                    return;
                }
            }

            if (newBundle.DisableDatabase)
            {
                this.SetInvalid(InvalidReason.StopTimeExpired, newBundle.Message);
                return;
            }

            if (newBundle.IsSubscription)
            {
                if (newBundle.QuoteBookmark)
                {
                    this.SetInvalid(InvalidReason.SubscriptionExpired, newBundle.Message);
                    return;
                }
            }
            else
            {
                // The flag is decided by platform first: on iOS by the build date, elsewhere by
                // comparing the bundle version with the running version through three helpers,
                // with the build date as the last resort. The bundle is then rejected with
                // MaintenanceExpired when the flag ends up false.
                bool maintenanceExpired = true;
                if (FileInvoker.ProductInfo.ProductOS == ProductOS.iOS)
                {
                    maintenanceExpired = newBundle.FindAssistant
                        ? !newBundle.CloseComponent(FileInvoker.PublishGroup.BuildDate)
                        : false;
                }
                else if (MenuItemSite.PublishGroup(newBundle.Version, FileInvoker.PublishGroup.Version))
                {
                    maintenanceExpired = newBundle.FindAssistant;
                }
                else if (StubQueue.PublishGroup(newBundle.Version, FileInvoker.PublishGroup.Version)
                    && newBundle.FindAssistant)
                {
                    maintenanceExpired = true;
                }
                else if (PaneHelper.PublishGroup(newBundle.Version, FileInvoker.PublishGroup.Version)
                    && !newBundle.FindAssistant)
                {
                    maintenanceExpired = false;
                }
                else
                {
                    maintenanceExpired = !newBundle.CloseComponent(FileInvoker.PublishGroup.BuildDate);
                }

                if (!maintenanceExpired)
                {
                    this.SetInvalid(InvalidReason.MaintenanceExpired, newBundle.Message);
                    return;
                }
            }

            // Only a Standard or Professional edition can be granted from a bundle; any other
            // edition is rejected with a fixed message.
            if (newBundle.Edition != LicenseStatusMode.Standard
                && newBundle.Edition != LicenseStatusMode.Professional)
            {
                this.SetInvalid(InvalidReason.EditionNotEntitled, ViewTree.PublishGroup(60907));
                return;
            }

            this.SetValid(newBundle.Edition);
        }

        /// <summary>
        /// Records the key as the source and maps its product to AttemptedMode. Other products
        /// leave AttemptedMode unchanged. The key is then checked for parse validity, perpetual
        /// status, maintenance date against build date, and temporary expiry.
        /// </summary>
        void ValidateManualKey(DockingPaneCollection key, string username)
        {
            this.Source = EntitlementSource.KeyCode;
            this.LicenseKeyCode = key.FormattedKey;
            this.Username = username;

            switch (key.Product)
            {
                case DockingPaneCollection.CommandToken.Standard:
                    this.AttemptedMode = LicenseStatusMode.Standard;
                    break;
                case DockingPaneCollection.CommandToken.Pro:
                    this.AttemptedMode = LicenseStatusMode.Professional;
                    break;
            }

            if (!key.IsValid)
            {
                this.SetInvalid(InvalidReason.InvalidKeyString, key.StatusMessage);
                return;
            }

            // Should we do a server check on this?
            if (key.IsPerpetual)
            {
                this.SetInvalid(InvalidReason.ServerCheckRequired, PackageScope.colorInstance);
                return;
            }
            // temp key or a key string, check whether maintenance expired
            // OR whether the temp key expired
            else if (key.UpdatesExpirationDate.HasValue
                && FileStack.PublishGroup(key.UpdatesExpirationDate.Value, FileInvoker.PublishGroup.BuildDate))
            {
                this.SetInvalid(InvalidReason.KeyMaintenanceExpired, PackageScope.colorInstance);
                return;
            }
            else if (key.ExpirationDate.HasValue)
            {
                DateTime now = DateTime.UtcNow;
                // ToUniversalTime on an already UTC value leaves it unchanged. The one-day window
                // matches ResolveBitmap: an expiry 30 hours ago gives 1.25 days and fails.
                TimeSpan timeFromIssueDate = now.ToUniversalTime() - key.ExpirationDate.Value;
                if (timeFromIssueDate.TotalDays > 1)
                {
                    // no complementary mobile keys
                    this.SetInvalid(InvalidReason.TempKeyExpired, PackageScope.colorInstance);
                    return;
                }
            }

            // Reached with Free only when the product set no mode and AttemptedMode already held
            // Free.
            if (this.AttemptedMode == LicenseStatusMode.Free)
            {
                this.SetInvalid(InvalidReason.WrongProduct, PackageScope.colorInstance);
            }
            else
            {
                this.SetValid(this.AttemptedMode);
            }
        }
        #endregion Public Methods

        #region Server Connections
        public void RefreshFromServer()
        {
            if (this.mBundle == null)
            {
                // A refresh needs an existing bundle, because the stored key and options are read
                // from it.
                throw new Exception(ViewTree.PublishGroup(61185));
            }
            this.RefreshBundleFromServer(this.mBundle, false);
        }

        /// <summary>
        /// Fetches a new bundle and builds a separate EditorManager from it; this instance is left
        /// unchanged. The new instance goes to the license state through GenerateServer. On failure
        /// it is rebuilt from the current bundle, with key matching skipped, and the error is
        /// attached.
        /// </summary>
        async void RefreshBundleFromServer(ProjectManager currentBundle, bool overrideLimits)
        {
            // The key sent to the server is the current bundle's license key. The same value is
            // used as the expected key when the reply is applied.
            string encryptedResult = currentBundle.LicenseKey;

            // get new bundle from server
            EditorManager newAG = new EditorManager(this.mLicenseState);
            Exception refreshError = StubDictionary.colorInstance;
            ProjectManager result = EmulatorScope.colorInstance;

            try
            {
                // With overrideLimits set, the bundle's own overuse override is sent, so
                // ContinueOveruse can ask the server to allow usage past the limit.
                result = await this.mLicenseState.GenerateEditor(encryptedResult, this.Username, this.Email, currentBundle != null && currentBundle.PrivacyMode, overrideLimits ? currentBundle.OveruseOverride : PackageScope.colorInstance);
            }
            catch (Exception ex)
            {
                refreshError = ex;
            }

            if (result != null && result.ValidSignature)
            {
                // allow new license to process a refresh but don't indefinitely refresh
                newAG.ApplyBundle(result, encryptedResult, false, false);
            }
            else if (currentBundle != null)
            {
                // Server checks are not skipped here, so this fallback cannot start another
                // refresh through Bundle Override.
                newAG.ApplyBundle(currentBundle, currentBundle.LicenseKey, true, false);
            }
            else
            {
                newAG.SetInvalid(InvalidReason.InvalidSignature, result.Message);
            }

            if (refreshError != null)
            {
                // The caught exception is kept on the new instance as its ExceptionBundle.
                newAG.SaveTextFile(refreshError);
            }

            this.mLicenseState.GenerateServer(newAG);
        }

        public void ContinueOveruse()
        {
            this.RefreshBundleFromServer(this.mBundle, true);
        }
        #endregion Server Connections

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            // Builds a plain summary from labelled fields. Dates without a bundle print as
            // MinValue.
            builder.Append(ViewTree.PublishGroup(61226) + (this.Registered ? ViewTree.PublishGroup(25252) : ViewTree.PublishGroup(51288)));

            builder.Append(ViewTree.PublishGroup(61249) + ExpirationDate.ToShortDateString());
            builder.Append(ViewTree.PublishGroup(61282) + IssueDate.ToShortDateString());
            builder.Append(ViewTree.PublishGroup(61305) + InstallDate.ToShortDateString());
            builder.Append(ViewTree.PublishGroup(61332) + LicenseCount);
            builder.Append(ViewTree.PublishGroup(61361) + MaintenanceGoodThrough.ToShortDateString());
            builder.Append(ViewTree.PublishGroup(61410) + LicenseKeyCode);
            builder.Append(ViewTree.PublishGroup(61447) + Username);
            builder.Append(ViewTree.PublishGroup(61484) + ProgramVersion);

            return builder.ToString();
        }

        public bool AllocateFile()
        {
            // A null AllowedModes counts as not entitled.
            return this.AllowedModes == null ? false : this.AllowedModes.Contains(this.EffectiveMode);
        }

        public bool SaveServer()
        {
            // Compares the mode held by the license state's FindXmlFile with AttemptedMode. A
            // stored Free always gives false; otherwise any difference gives true. For example,
            // stored Professional with attempted Standard gives true.
            return this.mLicenseState.FindXmlFile == LicenseStatusMode.Free
                ? false
                : this.AttemptedMode != this.mLicenseState.FindXmlFile;
        }

        public void SaveTextFile(Exception ex)
        {
            // Wraps the exception so the license state can show it with the refreshed record.
            this.mException = new ExceptionBundle(ex);
        }

        /// <summary>
        /// Validates the bundle, then may apply Bundle Override. That happens only when the result
        /// is not entitled, server checks are not skipped, and validation set checkBundleOverride.
        /// </summary>
        void ApplyBundle(ProjectManager bundle, string restModel, bool skipKeyMatch, bool skipServerCheck)
        {
            this.ValidateBundle(bundle, restModel, skipKeyMatch);

            if (!this.Entitled && skipServerCheck && this.checkBundleOverride)
            {
                // even though the bundle was invalid, we trust the server to grant a wider
                // license than what' in cache - Bundle Override!
                // We need to do this since during the process of refreshing a bundle from
                // a server, we can't communicate new permissions back until we have a new bundle.
                // A bundle without a valid signature grants nothing until the server answers.
                if (bundle.ValidSignature)
                {
                    this.SetValid(bundle.Edition, true);
                }
                // Runs without being awaited. The refreshed license reaches the state later
                // through GenerateServer, not through this instance.
                this.RefreshBundleFromServer(bundle, false);
            }
        }

        /// <summary>
        /// Grants Free and records the reason. Unlike SetValid, it leaves the record unlocked.
        /// </summary>
        void SetInvalid(InvalidReason reason, string nextTryMessage = null)
        {
            this.UnlockLicense();

            this.EntitledMode = LicenseStatusMode.Free;
            if (this.Source == EntitlementSource.Bundle && this.mBundle != null)
            {
                // AttemptedMode keeps what was asked for: a bundle's edition, or Professional for
                // a trial. A key source keeps the value ValidateManualKey set.
                this.AttemptedMode = this.mBundle.Edition;
            }
            else if (this.Source == EntitlementSource.Trial)
            {
                this.AttemptedMode = LicenseStatusMode.Professional;
            }
            // Entitled Free always gives an allowed list of just Free.
            this.AllowedModes = EditorManager.DisposeProcess(this.EntitledMode);

            this.InvalidReason = reason;
            if (string.IsNullOrEmpty(nextTryMessage))
            {
                // Without a message from the caller, the fallback text for the reason is used.
                // Reasons that GenerateEditor does not handle give an empty string, so
                // MessageForUser stays as it was.
                nextTryMessage = this.GenerateEditor();
            }

            if (!string.IsNullOrEmpty(nextTryMessage) && string.IsNullOrEmpty(this.MessageForUser))
            {
                this.MessageForUser = nextTryMessage;
            }

            this.InitializeDetails();
        }

        /// <summary>
        /// Maps four reasons to fixed texts and every other reason to an empty string.
        /// </summary>
        public string GenerateEditor()
        {
            switch (this.InvalidReason)
            {
                case InvalidReason.ServerCheckRequired:
                    return ViewTree.PublishGroup(61517);
                case InvalidReason.KeyMaintenanceExpired:
                    return ViewTree.PublishGroup(61612);
                case InvalidReason.TempKeyExpired:
                    return ViewTree.PublishGroup(61679);
                case InvalidReason.WrongProduct:
                    return ViewTree.PublishGroup(61740);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Grants a mode and locks the record. Later writes through guarded setters throw until
        /// something unlocks it again, as UncheckPane does for the username.
        /// </summary>
        void SetValid(LicenseStatusMode mode, bool needsServerCheck = false)
        {
            this.UnlockLicense();

            this.AttemptedMode = mode;
            this.EntitledMode = mode;
            this.AllowedModes = EditorManager.DisposeProcess(this.EntitledMode);
            this.InvalidReason = InvalidReason.None;
            // A provisional grant from Bundle Override passes true here; every other caller leaves
            // it false.
            this.ServerCheckPending = needsServerCheck;

            this.InitializeDetails();

            this.LockLicense();
        }

        /// <summary>
        /// Settles EffectiveMode from the requested mode. A Free request falls back to
        /// AttemptedMode. When that mode is not allowed, Professional steps down to Standard if
        /// Standard is allowed; otherwise a reason is recorded if none exists. For example,
        /// entitled Standard (allowed Standard and Free) with a Professional request ends as
        /// Standard.
        /// </summary>
        public void GenerateServer(LicenseStatusMode mode)
        {
            this.UnlockLicense();

            this.EffectiveMode = mode;
            if (this.EffectiveMode == LicenseStatusMode.Free)
            {
                this.EffectiveMode = this.AttemptedMode;
            }

            // currently, not entitled and valid are roughly equivalent. At some point in the future,
            // this may change
            if (!this.AllocateFile())
            {
                // time to fail, with maybe some fallback options
                if (EffectiveMode == LicenseStatusMode.Professional
                    && this.AllowedModes.Contains(LicenseStatusMode.Standard))
                {
                    // check entitlement for a downgrade->success scenario
                    // (pro->std)
                    this.EffectiveMode = LicenseStatusMode.Standard;
                }
                else
                {
                    // An earlier, more specific reason is not overwritten.
                    if (this.InvalidReason == InvalidReason.None)
                    {
                        this.InvalidReason = InvalidReason.EffectiveModeNotEntitled;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the modes an entitlement covers, each higher mode including the ones below it.
        /// Professional gives Professional, Standard, Free; Standard gives Standard, Free; Free
        /// gives Free. Any other value gives an empty list.
        /// </summary>
        public static List<LicenseStatusMode> DisposeProcess(LicenseStatusMode allocatedMode)
        {
            List<LicenseStatusMode> allowedModes = new List<LicenseStatusMode>();

            switch (allocatedMode)
            {
                case LicenseStatusMode.Professional:
                    allowedModes.Add(LicenseStatusMode.Professional);
                    allowedModes.Add(LicenseStatusMode.Standard);
                    allowedModes.Add(LicenseStatusMode.Free);
                    break;
                case LicenseStatusMode.Standard:
                    allowedModes.Add(LicenseStatusMode.Standard);
                    allowedModes.Add(LicenseStatusMode.Free);
                    break;
                case LicenseStatusMode.Free:
                    allowedModes.Add(LicenseStatusMode.Free);
                    break;
            }

            return allowedModes;
        }

        /// <summary>
        /// Copies the trial record into the license fields. The setters are guarded, so the record
        /// must be unlocked, as it is when UnregisterPlugin runs on a new instance.
        /// </summary>
        private void ApplyTrial(ActivityEditor trial)
        {
            this.Source = EntitlementSource.Trial;
            this.ActiveTrial = !trial.AllocateFile;
            this.TrialExpired = trial.AllocateFile;
            this.TrialDaysRemaining = trial.DisableDatabase;
            this.DaysRunInTrial = trial.FindXmlFile;
            this.TrialExpirationDate = trial.QuoteDrive;
            this.TrialRunCount = trial.FindXmlFile;
            this.InstallDate = trial.PublishGroup;
        }

        public void Apply(LicenseStatusMode effectiveMode)
        {
            // Only notifies the license state with this record's ID; no field here changes.
            this.mLicenseState.ApplyLicense(this.ID, effectiveMode); // Notify the license state that our state changed 
        }

        /// <summary>
        /// Final step for the license in use: settle the mode, save it, mark it applied and lock
        /// it. Then either schedule expiry re-checks for a paid entitled mode or stop the
        /// scheduler.
        /// </summary>
        public void ListDevice(LicenseStatusMode mode)
        {
            this.GenerateServer(mode);
            this.SaveState();
            // Writes the field directly, so no lock check runs.
            this.mApplied = true;
            this.LockLicense(); // no more host modifications allowed
            if (this.Entitled && this.EffectiveMode != LicenseStatusMode.Free)
            {
                // find the next time for license change to be noted
                this.ScheduleExpirationChecks();
            }
            else
            {
                // Tell the business layer to stop polling since all we've got is a trial
                this.mLicenseState.Scheduler.FindXmlFile();
            }
        }

        /// <summary>
        /// Same settle and save as ListDevice, but it neither locks nor changes any timer.
        /// </summary>
        public void SelectMenuItem(LicenseStatusMode mode)
        {
            this.GenerateServer(mode);
            this.SaveState();
        }

        /// <summary>
        /// Writes the current license into the shared state record, so the next UnregisterPlugin
        /// can rebuild it.
        /// </summary>
        void SaveState()
        {
            FunctionQueue state = this.mLicenseState.QuoteBookmark;
            state.LicenseKey = this.LicenseKeyCode;
            state.Username = this.Username;
            state.Email = this.Email;

            // Only a bundle with a valid signature is saved; otherwise the saved bundle is
            // cleared, so a bad bundle is not reloaded.
            if (this.mBundle != null && this.mBundle.ValidSignature)
            {
                state.PluginKey = this.mBundle.OriginalSerializedBundle;
            }
            else
            {
                state.PluginKey = string.Empty;
            }

            // always stash requested access for next time to see if we
            // can comply
            state.ProductType = this.EffectiveMode;
        }

        public string[] DebugInfo
        {
            get { return this.NavigateControl(true, true); }
            set { }
        }

        /// <summary>
        /// Builds debug lines: a summary line, optionally with the key added through
        /// ProcessInfo.PublishGroup, a trial line for trial sources, and an optional bundle dump.
        /// </summary>
        public string[] NavigateControl(
            bool printBundle = true,
            bool printLoggedKey = true)
        {
            List<string> info = new List<string>();

            // The effective mode name is passed twice, so the format string can use it in two
            // places.
            string licenseInfo = string.Format(ViewTree.PublishGroup(61795), LicenseExtensions.GetEffectiveModeName(this), LicenseExtensions.GetEffectiveModeName(this), this.Source.ToString(), this.InvalidReason.ToString());
            if (printLoggedKey)
            {
                licenseInfo = ProcessInfo.PublishGroup(licenseInfo, ViewTree.PublishGroup(61910), this.LicenseKeyCode);
            }
            info.Add(licenseInfo);

            if (this.Source == EntitlementSource.Trial)
            {
                info.Add(string.Format(ViewTree.PublishGroup(61929), this.TrialExpirationDate.ToShortDateString(),
                    this.DaysRunInTrial, this.InstallDate.ToShortDateString()));
            }
            if (printBundle && this.mBundle != null)
            {
                info.Add(ViewTree.PublishGroup(61984) + this.mBundle.PublishGroup());
            }

            return info.ToArray();
        }

        /// <summary>
        /// Same lines as DebugInfo, but without the key or the bundle dump.
        /// </summary>
        public string[] FindAction()
        {
            return this.NavigateControl(false, false);
        }

        /// <summary>
        /// Refreshes the derived details after each validation. Both callers, SetValid and
        /// SetInvalid, unlock first because the setters used here are guarded.
        /// </summary>
        void InitializeDetails()
        {
            DateTime expirationTime = default(DateTime);

            //
            // General initialization
            //
            this.MaintenanceGoodThrough = expirationTime;
            // Defaults: no maintenance date and a terminated subscription. They stay in force
            // unless a source below replaces them.
            this.SubscriptionStatus = SubscriptionStatus.Terminated;

            //
            // Specialized init
            //
            if (this.Source == EntitlementSource.Bundle) // From a server bundle
            {
                // Bundle sources overwrite the key, username and email with the bundle's values.
                // This needs mBundle set, which ValidateBundle does before any check.
                this.LicenseKeyCode = this.mBundle.LicenseKey;
                this.Username = this.mBundle.AllocateFile(ViewTree.PublishGroup(62009));
                this.Email = this.mBundle.Email;
                if (!this.mBundle.IsSubscription)
                {
                    // Assigned licenses
                    expirationTime = this.mBundle.MaintenanceExpiration;
                    // Stored maintenance expiration is converted to local time for display;
                    // key-based maintenance dates are used as they are.
                    this.MaintenanceGoodThrough = expirationTime.ToLocalTime();
                }
                else if (this.mBundle.UncheckPane)
                {
                    // When the bundle's UncheckPane flag is set, a cancelled or expired
                    // subscription, or a false AllocateFile on the license state, gives
                    // Terminated; anything else gives ExpiredNoServer.
                    if (this.mBundle.SubscriptionStatus == Seldevel.Licensing.SubscriptionStatus.Cancelled ||
                        this.mBundle.SubscriptionStatus == Seldevel.Licensing.SubscriptionStatus.Expired ||
                        !mLicenseState.AllocateFile)
                    {
                        this.SubscriptionStatus = Seldevel.Licensing.SubscriptionStatus.Terminated;
                    }
                    else
                    {
                        this.SubscriptionStatus = Seldevel.Licensing.SubscriptionStatus.ExpiredNoServer;
                    }
                }
                else
                {
                    this.SubscriptionStatus = this.mBundle.SubscriptionStatus;
                }
            }
            else if (this.Source == EntitlementSource.KeyCode)
            {
                DockingPaneCollection key = DockingPaneCollection.Parse(this.LicenseKeyCode, false);
                if (key.UpdatesExpirationDate.HasValue)
                {
                    this.MaintenanceGoodThrough = key.UpdatesExpirationDate.Value;
                }
            }

            //
            // Default username / machineID
            //
            if (string.IsNullOrEmpty(this.Username))
            {
                // A missing username falls back to the stored one, then to the machine name, so it
                // is never left empty.
                this.Username = this.mLicenseState.QuoteBookmark.Username;
                if (string.IsNullOrEmpty(this.Username))
                {
                    this.Username = System.Environment.MachineName;
                }
            }

            if (String.IsNullOrEmpty(this.Email))
            {
                this.Email = this.mLicenseState.QuoteBookmark.Email;
            }
        }

        /// <summary>
        /// The licence holds nothing that needs releasing; the licence state keeps its record of it.
        /// </summary>
        public void Dispose()
        {
        }

        public bool IsFreeMode()
        {
            return LicenseExtensions.IsFree(this);
        }

        public bool IsStdMode()
        {
            return LicenseExtensions.IsStandard(this);
        }

        public bool IsProMode()
        {
            return LicenseExtensions.IsPro(this);
        }

        public bool IsCloudConnectEnabled()
        {
            return LicenseExtensions.IsCloudConnectEnabled(this);
        }

        public bool IsMaintenanceActive()
        {
            return LicenseExtensions.IsMaintenanceActive(this);
        }

        void OnSubscriptionRenewal()
        {
            this.RevalidateLicense();
        }

        /// <summary>
        /// Passed as an argument to ProjectManager.SearchBookmark when a stored bundle is rebuilt.
        /// </summary>
        public static string colorInstance = ViewTree.PublishGroup(62026);

        public void LockLicense()
        {
            this.mLocked = true;
        }

        void UnlockLicense()
        {
            this.mLocked = false;
        }

        /// <summary>
        /// Guard called by every locked setter. It throws a plain Exception with a looked-up
        /// message.
        /// </summary>
        void EnsureUnlocked()
        {
            if (this.mLocked)
            {
                throw new Exception(ViewTree.PublishGroup(60331));
            }
        }
    }
}
