using System;
using Seldevel.Common;
using System.Threading.Tasks;
using Seldevel.Licensing;

namespace CoreLib
{
    /// <summary>
    /// A client-side licensing service provider that operates on a remote
    /// server process.
    /// </summary>
    public class ActivityDesigner : Remoting.Remotable, ILicenseService
    {
        public string[] GetDebugInfo(bool incBundleValues, bool includeKey)
        {
            return DoRemoteFunction<string[]>("MeldeTec.Licensing.Client.RemoteLicenseService"._(11),
                incBundleValues, includeKey);
        }

        public event SelectionTable LicenseApplied;
        public event SelectionTable RemoteLicenseApplied
        {
            add
            {
                SubscribeEvent(value, "MeldeTec.Licensing.Client.RemoteLicenseService"._(12));
            }
            remove
            {
                UnsubscribeEvent(value, "MeldeTec.Licensing.Client.RemoteLicenseService"._(12));
            }
        }

        /// <summary>
        /// This holds the last fetch or the last pushed license. GetCurrent reads it first and only
        /// goes back to the server when it is null or gives null.
        /// </summary>
        private Task<RemoteLicense> currentLicense;

        public ActivityDesigner(string prefix, Remoting.IClientTransport transport)
            : base(prefix, transport)
        {
            // This subscribes to the remote event during construction, so pushed license changes
            // update the cached license before anything subscribes to LicenseApplied.
            RemoteLicenseApplied += OnRemoteLicenseApplied;
        }

        public async Task<RemoteLicense> FetchCurrent()
        {
            // The task is stored before it is awaited, so a GetCurrent call made meanwhile waits
            // on the same request and does not start another one.
            currentLicense = DoRemoteFunctionAsync<RemoteLicense>(
                "MeldeTec.Licensing.Client.RemoteLicenseService"._(14));
            var lic = await currentLicense;
            return lic;
        }

        private void OnRemoteLicenseApplied(ILicense lic)
        {
            // The pushed license replaces the cache with a finished task. Later GetCurrent calls
            // then return it without a remote call.
            currentLicense = Task.FromResult(DockingPaneInvoker.PublishGroup(lic));

            if (LicenseApplied != null)
            {
                LicenseApplied(lic);
            }
        }

        public bool CanApplyLicenseKey(string licenseKey, out DockingPaneCollection parsedKey, out string error)
        {
            // This check runs locally and makes no call to the server process.
            return EditorManager.ResolveBitmap(licenseKey, out parsedKey, out error);
        }

        public ILicense ValidateLicense()
        {
            var lic = DoRemoteFunction<RemoteLicense>(
                "MeldeTec.Licensing.Client.RemoteLicenseService"._(15));
            // Each license that comes back from the server is passed this service before it is
            // returned. ApplyLicense and the other void calls return nothing to pass it to.
            lic.SetService(this);

            return lic;
        }

        public async Task<ILicense> ValidateLicenseKey(string licenseKey, string username, string email, string overuseOverride)
        {
            var lic = await DoRemoteFunctionAsync<RemoteLicense>("MeldeTec.Licensing.Client.RemoteLicenseService"._(16),
                licenseKey, username, email, overuseOverride);
            lic.SetService(this);
            return lic;
        }

        public async Task<ILicense> HandlePowerUpUrl(Uri uri)
        {
            var lic = await DoRemoteFunctionAsync<RemoteLicense>("MeldeTec.Licensing.Client.RemoteLicenseService"._(17),
                uri);
            lic.SetService(this);
            return lic;
        }

        public ILicense GetCurrent()
        {
            // This blocks on async work. If it is called on a thread with a synchronization
            // context that the awaited remote call needs, it can stop progress.
            ILicense lic = currentLicense == null ? null : currentLicense.GetAwaiter().GetResult();
            if (lic == null)
            {
                lic = FetchCurrent().GetAwaiter().GetResult();
            }
            return lic;
        }

        public void ApplyLicense(string licenseID, LicenseStatusMode effectiveMode)
        {
            DoRemoteFunction("MeldeTec.Licensing.Client.RemoteLicenseService"._(18), licenseID, effectiveMode);
        }

        public ILicense ChangeEffectiveMode(LicenseStatusMode mode)
        {
            var lic = DoRemoteFunction<RemoteLicense>("MeldeTec.Licensing.Client.RemoteLicenseService"._(19), mode);
            lic.SetService(this);
            return lic;
        }

        public void ApplyLicenseOnRestart(string licenseID, LicenseStatusMode mode)
        {
            DoRemoteFunction("MeldeTec.Licensing.Client.RemoteLicenseService"._(20), licenseID, mode);
        }

        public void ContinueOveruse(string licenseID)
        {
            DoRemoteFunction("MeldeTec.Licensing.Client.RemoteLicenseService"._(21), licenseID);
        }

        public void RefreshFromServer(string licenseID)
        {
            DoRemoteFunction("MeldeTec.Licensing.Client.RemoteLicenseService"._(22), licenseID);
        }
    }
}
