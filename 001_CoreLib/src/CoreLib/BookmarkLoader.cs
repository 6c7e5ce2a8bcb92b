/*
 * Manages license state: a current license, a dictionary of known licenses keyed by ID, settings
 * cached from a settings store, and a bundle registry. ValidateLicenseKey checks a key locally
 * first. It then goes through ValidateWithServer to GenerateEditor, which builds the request
 * parameters, spaces requests at least `aky` apart and calls the license server client. Results
 * reach listeners through events: UnregisterPlugin through GenerateServer, LicenseApplied
 * (forwarded to RemoteLicenseApplied) when ApplyLicense switches licenses, and NavigateControl for
 * exceptions. ApplyLicense and related methods look up IDs registered through DisposeProcess and
 * throw for unknown IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Remoting;
using Seldevel.Licensing;

namespace CoreLib {
	public class BookmarkLoader : RemotableService, ILicenseService, IDisposable {
		private EditorManager currentLicense;
		private ClientCollection settingsStore;
		private PaneManager scheduler = new PaneManager();
		private DriveType licenseServer = new LicenseServerClient();
		private ActivityEditor bundleRegistry = new ActivityEditor();
		private FunctionQueue licenseSettings;
		private bool bundlesEnabled = true;
		/// <summary>
		/// Reset to 0 after each successful server call and incremented on each failure;
		/// AllocateFile and the backoff in DeleteBitmap read it.
		/// </summary>
		private int failedRequestCount;
		/// <summary>
		/// Minimum spacing between server requests in GenerateEditor; public and mutable, so
		/// callers can change the throttle.
		/// </summary>
		public TimeSpan aky = TimeSpan.FromSeconds(7);

		public event Action<Exception> NavigateControl;

		/// <summary>
		/// Set just before each server call, including calls that then fail, so failures also count
		/// toward the throttle.
		/// </summary>
		private DateTime lastRequestTime;

		public event SelectionTable LicenseApplied;

		/// <summary>
		/// Filled only by DisposeProcess; lookups in GetLicenseById and ApplyLicenseOnRestart throw
		/// for IDs that were never added.
		/// </summary>
		private Dictionary<string, EditorManager> knownLicenses = new Dictionary<string, EditorManager>();

		public event SelectionTable RemoteLicenseApplied;

		public event DeviceAttribute UnregisterPlugin;

		/// <summary>
		/// colorInstance must not be null, since it is dereferenced right away; each bundle it
		/// lists is registered before the initial license is built.
		/// </summary>
		public BookmarkLoader(ClientCollection colorInstance, IServerTransport nextAddress = null) : base(nextAddress, ViewTree.PublishGroup(64278), true)
		{
			Scheduler.PublishGroup += OnSchedulerException;
			this.settingsStore = colorInstance;
			if (colorInstance.AllocateFile != null)
			{
				foreach (var key in colorInstance.AllocateFile)
				{
					bundleRegistry.UncheckPane(key);
				}
			}
			this.currentLicense = new EditorManager(this)
			{
				MachineID = FileInvoker.ProductInfo.NavigateControl
			};
			// Wired here so every ApplyLicense call also raises RemoteLicenseApplied through
			// OnLicenseApplied.
			LicenseApplied += OnLicenseApplied;
		}

		public PaneManager Scheduler {
			get { return scheduler; }
			private set { scheduler = value; }
		}

		/// <summary>
		/// True after a failed server request until the next successful one resets the count.
		/// </summary>
		public bool AllocateFile => failedRequestCount > 0;

		public ILicense ClearIcon()
        {
			return new RemoteLicense(this.currentLicense);
        }

		/// <summary>
		/// Loads settings lazily and caches them; when the store returns null, a new FunctionQueue
		/// is used instead.
		/// </summary>
		public FunctionQueue QuoteBookmark => this.licenseSettings ?? (this.licenseSettings = this.settingsStore.QuoteDrive() ?? new FunctionQueue());

		public LicenseStatusMode FindXmlFile => this.currentLicense.EffectiveMode;

		/// <summary>
		/// Unlike QuoteBookmark, this getter applies no fallback when the store returns null.
		/// </summary>
		public LicenseStatusMode FindAssistant
		{
			get
			{
				if (licenseSettings == null)
				{
					this.licenseSettings = this.settingsStore.QuoteDrive();
				}
				return this.licenseSettings.ProductType;
			}
		}

		/// <summary>
		/// Returns null after SearchBookmark(false); UncheckPane returns the registry regardless of
		/// that flag.
		/// </summary>
		public ActivityEditor DisableDatabase => this.bundlesEnabled ? this.bundleRegistry : null;

		private void ApplyValidatedLicense()
		{
			// ApplyLicense succeeds only if this new license's ID is already in knownLicenses, for
			// example through DisposeProcess.
			var license = this.ValidateLicense();
			this.ApplyLicense(license.ID, license.EffectiveMode);
		}

		public ActivityEditor UncheckPane()
		{
			return this.bundleRegistry;
		}

		public void ClearMenuItem(DriveType server) {
			this.licenseServer = server;
		}

		public void SearchBookmark(bool enabled) {
			this.bundlesEnabled = enabled;
		}

		public void IncreasePlugin(string value) {
			// Sets a static value shared by all EditorManager instances; GenerateEditor passes it
			// when parsing the server reply.
			EditorManager.colorInstance = value;
		}

		public void ResolveBitmap(BookmarkInfo bundle) {
			this.bundleRegistry.UncheckPane(bundle);
		}

		public bool CanApplyLicenseKey(string licenseKey, out DockingPaneCollection parsedKey, out string error)
		{
			return EditorManager.ResolveBitmap(licenseKey, out parsedKey, out error);
		}

		public ILicense GetCurrent()
		{
			return this.currentLicense;
		}

		public Task<ILicense> HandlePowerUpUrl(Uri uri)
		{
			var query = OutlineContext.PublishGroup(uri.Query);
			var licenseKey = query["k"];
			var username = query["u"];

			// Only links whose host is "authlink.example" and that carry both the "k" key and the "u"
			// user parameters are accepted.
			if (uri.Host != "authlink.example" || licenseKey == null || username == null)
			{
				throw new ArgumentException("This URL notation is not supported");
			}
			// The key and user go to validation with no email and no overuse override; bad links
			// throw synchronously instead of returning a faulted task.
			return this.ValidateLicenseKey(licenseKey, username, null, null);
		}

		/// <summary>
		/// Declared async void, so no exception can reach the caller; all are routed to
		/// NavigateControl, and a successful result is raised through UnregisterPlugin.
		/// </summary>
		public async void SaveTextFile(string licenseKey, string username, string email)
		{
			try {
				var license = await this.ValidateLicenseKey(licenseKey, username, email,
					overuseOverride: null).ConfigureAwait(continueOnCapturedContext: false);
				this.GenerateServer(license);
			}
			catch (Exception exception) {
				this.NavigateControl?.Invoke(exception);
			}
		}

		public void DeleteVector(LicenseStatusMode mode) {
			// Expects licenseSettings to be loaded already, for example through QuoteBookmark; the
			// changed mode is then persisted.
			this.licenseSettings.ProductType = mode;
			this.settingsStore.PublishGroup(this.licenseSettings);
		}

		private EditorManager GetLicenseById(string licenseID) {
			if (!this.knownLicenses.TryGetValue(licenseID, out var value))
			{
				throw new Exception(BookmarkType.PublishGroup(ViewTree.PublishGroup(64192), licenseID));
			}
			return value;
		}

		public void ContinueOveruse(string licenseID) {
			this.GetLicenseById(licenseID).ContinueOveruse();
		}

		public void RefreshFromServer(string licenseID) {
			this.GetLicenseById(licenseID).RefreshFromServer();
		}

		public void ApplyLicense(string licenseID, LicenseStatusMode mode) {
			var license = this.GetLicenseById(licenseID);
			// Inherit resolves to the stored product type; for example, Inherit with a stored
			// ProductType of X calls ListDevice(X). Reading QuoteBookmark also loads the settings
			// saved below.
			if (mode == LicenseStatusMode.Inherit) {
				mode = this.QuoteBookmark.ProductType;
			}
			license.ListDevice(mode);
			// The current license is replaced before saving and before the event, so handlers see
			// the new license.
			this.currentLicense = license;
			this.settingsStore.PublishGroup(this.licenseSettings);
			this.LicenseApplied?.Invoke(license);
		}

		/// <summary>
		/// Unlike ApplyLicense, this neither resolves Inherit nor changes currentLicense nor raises
		/// events; it only records the mode and saves settings.
		/// </summary>
		public void ApplyLicenseOnRestart(string licenseID, LicenseStatusMode mode) {
			if (!this.knownLicenses.TryGetValue(licenseID, out var license))
			{
				throw new Exception(BookmarkType.PublishGroup(ViewTree.PublishGroup(64192), licenseID));
			}
			license.SelectMenuItem(mode);
			this.settingsStore.PublishGroup(this.licenseSettings);
		}

		public ILicense ChangeEffectiveMode(LicenseStatusMode mode) {
			// Changes the current license in place without saving settings or raising any event.
			this.currentLicense.Apply(mode);
			return this.currentLicense;
		}

		public ILicense ValidateLicense()
		{
			var license = new EditorManager(this);
			license.UnregisterPlugin();
			return license;
		}

		/// <summary>
		/// Fire-and-forget follow-up for slow server replies; only bundle-sourced results are
		/// reported, and errors go to NavigateControl.
		/// </summary>
		private async void ReportLicenseWhenReady(Task<ILicense> licenseTask)
        {
			try
			{
				var license = await licenseTask.ConfigureAwait(false);
				if (license.Source == EntitlementSource.Bundle)
					this.GenerateServer(license);
			}
			catch (Exception e)
			{
				NavigateControl?.Invoke(e);
			}
		}

		public async Task<ILicense> ValidateLicenseKey(string licenseKey, string username, string email,
			string overuseOverride)
		{
			// Normalizes the key, so null becomes empty and " abc-12 " becomes "ABC-12".
			licenseKey = licenseKey == null ? string.Empty : licenseKey.Trim().ToUpper();
			ILicense license = null;
			var mgLicense = new EditorManager(this);
			mgLicense.QuoteBookmark(licenseKey, username);
			// A malformed key or one for another product returns the local result without
			// contacting the server.
			if (mgLicense.InvalidReason == InvalidReason.InvalidKeyString ||
				mgLicense.InvalidReason == InvalidReason.WrongProduct)
			{
				return mgLicense;
			}
			var licenseTask = this.ValidateWithServer(licenseKey, username, email, overuseOverride);
			// A locally entitled key waits at most 2 seconds; if the server is slower, the local
			// license is returned and the server result is reported later.
			if (mgLicense.Entitled)
			{
				var delayTask = Task.Delay(TimeSpan.FromSeconds(2));
				if (await Task.WhenAny(licenseTask, delayTask).ConfigureAwait(false) == delayTask)
				{
					this.ReportLicenseWhenReady(licenseTask);
					license = mgLicense;
				}
			}

			if (license == null)
			{
				license = await licenseTask.ConfigureAwait(false);
				// Non-bundle server results are folded into the local license by copying
				// ExceptionBundle; bundle results are returned as they are.
				if (license.Source != EntitlementSource.Bundle)
				{
					mgLicense.ExceptionBundle = license.ExceptionBundle;
					license = mgLicense;
				}
			}
			return license;
		}

		/// <summary>
		/// Server errors are caught and stored in the returned license through SaveTextFile, so
		/// this task does not fault for them; a null reply leaves the license unfilled.
		/// </summary>
		private async Task<ILicense> ValidateWithServer(string licenseKey, string username, string email, string overuseOverride = null) {
			var mgLicense = new EditorManager(this)
			{
				MachineID = FileInvoker.ProductInfo.NavigateControl
			};
			try {
				var servers = await this.GenerateEditor(licenseKey, username, email, false, overuseOverride)
				    .ConfigureAwait(continueOnCapturedContext: false);
				if (servers != null) {
					mgLicense.UncheckPane(servers, licenseKey, username);
				}
			}
			catch (Exception ex) {
				// NavigateControl fires only when FormInfo.PublishGroup returns null for the
				// exception.
				if (null == FormInfo.PublishGroup(ex)) {
					this.NavigateControl?.Invoke(ex);
				}
				mgLicense.SaveTextFile(ex);
			}
			return mgLicense;
		}

		public async Task<ProjectManager> GenerateEditor(string licenseKey, string username, string email, bool initialCache, string queryHandle = null) {
			var parameters = new Dictionary<string, string>();
			parameters[ViewTree.PublishGroup(62009)] = licenseKey;
			parameters[ViewTree.PublishGroup(147725)] = username;
			parameters[ViewTree.PublishGroup(147740)] = FileInvoker.ProductInfo.NavigateControl;
			parameters[ViewTree.PublishGroup(99483)] = FileInvoker.PublishGroup.FullVersion;
			parameters[ViewTree.PublishGroup(147757)] = BookmarkType.PublishGroup(ViewTree.PublishGroup(147764), FileInvoker.PublishGroup.Platform);
			parameters[ViewTree.PublishGroup(63448)] = email;
			if (!string.IsNullOrEmpty(queryHandle))
			{
				// The caller-supplied queryHandle becomes a parameter name here rather than a
				// value.
				parameters[queryHandle] = ViewTree.PublishGroup(63425);
			}
			// This extra product parameter is sent only when initialCache is false.
			if (!initialCache)
			{
				parameters[ViewTree.PublishGroup(147789)] = FileInvoker.ProductInfo.PublishGroup + ViewTree.PublishGroup(147802) + FileInvoker.ProductInfo.QuoteDrive;
			}

			var key = string.Empty;

			try {
				// If the last server request was not too long ago, delay this one as long as necessary
				var elapsedSinceRequest = DateTime.UtcNow - this.lastRequestTime;
				if (DomainConverter.PublishGroup(elapsedSinceRequest, this.aky))
				{
					await Task.Delay(EditorList.PublishGroup(this.aky, elapsedSinceRequest)).ConfigureAwait(continueOnCapturedContext: false);
				}
				// Recorded before awaiting the server, so concurrent or failing calls still space
				// out the next request.
				this.lastRequestTime = DateTime.UtcNow;
				key = await this.licenseServer.PublishGroup(parameters).ConfigureAwait(continueOnCapturedContext: false);
				this.failedRequestCount = 0;
			}
			catch (Exception e) {
				// Counts the failure for backoff and rethrows it wrapped in
				// LicenseServerException, which ValidateWithServer catches.
				this.failedRequestCount++;
				await Task.Delay(TimeSpan.FromMilliseconds(10))
				    .ConfigureAwait(continueOnCapturedContext: false);

				throw new LicenseServerException(e);
			}
			return ProjectManager.SearchBookmark(key, EditorManager.colorInstance, true);
		}

		public void EnableVector(DateTime firstDate, DateTime secondDate, DateTime thirdDate) {
			this.bundleRegistry.ClearMenuItem(firstDate, secondDate, thirdDate);
		}

		public void GenerateServer(ILicense license) {
			this.UnregisterPlugin?.Invoke(license);
		}

		public void DisposeProcess(EditorManager license) {
			// Dictionary.Add throws on a duplicate license ID.
			this.knownLicenses.Add(license.ID, license);
		}

		public DateTime DeleteBitmap(DateTime time) {
			// Backoff in minutes is 5 + 10 × failures, capped at 100 failures: 0 failures give 5,
			// 3 give 35, and 100 or more give 1005.
			var sleepMin = (int) (5 + (Math.Min(this.failedRequestCount, 100) * 10));
			var minGoodTime = DateTime.UtcNow.AddMinutes(sleepMin);

			return FileStack.PublishGroup(time, minGoodTime) ? minGoodTime : time;
		}

		public Task<string> ListDevice(string value, bool option)
		{
			return this.licenseServer.QuoteDrive(value, option);
		}


		public Task SelectMenuItem(string value)
		{
			return this.licenseServer.NavigateControl(value);
		}

		public void ProcessView()
		{
			// Reloads only settings that were already loaded, so lazy loading stays lazy; a null
			// from the store replaces the cached object.
			if (this.licenseSettings != null)
			{
				this.licenseSettings = this.settingsStore.QuoteDrive();
			}
		}

		public override void Dispose()
		{
			// Disposes the base service first, then the current license.
			base.Dispose();
			this.currentLicense?.Dispose();
		}

		public string[] GetDebugInfo(bool incBundleValues = true, bool includeKey = true)
		{
			var list = new List<string>();
			// The cast always succeeds because currentLicense is typed as EditorManager.
			var mglicense = (EditorManager)this.GetCurrent();
			list.AddRange(mglicense.NavigateControl(true, true));
			list.Add(BookmarkType.PublishGroup(ViewTree.PublishGroup(64257), this.Scheduler.DisableDatabase()));
			return list.ToArray();
		}

		private void OnSchedulerException(Exception exception) {
			// Copied to a local so the null check and the invoke use the same delegate.
			var handler = NavigateControl;
			handler?.Invoke(exception);
		}

		private void OnLicenseApplied(ILicense license) {
			var handler = RemoteLicenseApplied;
			handler?.Invoke(license);
		}
	}


}
