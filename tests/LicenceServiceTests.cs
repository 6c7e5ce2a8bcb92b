using System.Collections.Generic;
using System.Threading.Tasks;
using CoreLib;
using Seldevel.Licensing;
using Xunit;

namespace Tests
{
    public partial class EngineTests
    {
        /// <summary>The program's licence store (a registry value or a file in 004), kept in the test's memory.</summary>
        class MemoryLicenceStore : ClientCollection
        {
            FunctionQueue stored;
            public void PublishGroup(FunctionQueue settings) => stored = settings;
            public FunctionQueue QuoteDrive() => stored;
            public void NavigateControl() => stored = null;
            public IEnumerable<BookmarkInfo> AllocateFile => null;
        }

        /// <summary>
        /// The licence service as the program builds it at start (ServerInvoker.FindAction), after
        /// the program has named its product: the stored licence is validated and applied.
        /// </summary>
        static (BookmarkLoader, ILicense) StartLicensing()
        {
            FileInvoker.QuoteDrive(new Product());
            var service = new BookmarkLoader(new MemoryLicenceStore());
            var license = service.ValidateLicense();
            license.Apply(license.EffectiveMode);
            return (service, license);
        }

        [Fact]
        public void AFirstStartWithAnEmptyStoreHasATrialThatWasNeverGranted()
        {
            var (service, license) = StartLicensing();
            using var licensing = service;

            // No key and no bundle are stored, and no trial was granted, so the trial has no time left.
            Assert.Same(license, service.GetCurrent());
            Assert.Equal(EntitlementSource.Trial, license.Source);
            Assert.Equal(InvalidReason.TrialExpired, license.InvalidReason);
            Assert.Equal(LicenseStatusMode.Free, license.EntitledMode);
            Assert.Equal(LicenseStatusMode.Unknown, license.EffectiveMode);
            Assert.False(license.Entitled);
        }

        [Fact]
        public async Task AMadeUpKeyIsRefusedByTheServiceAndTheLicenceStays()
        {
            var (service, license) = StartLicensing();
            using var licensing = service;

            Assert.False(service.CanApplyLicenseKey("abcd-efgh-jkmn-pqrs", out _, out _));
            var refused = await service.ValidateLicenseKey("abcd-efgh-jkmn-pqrs", "user", "user@example.org", null);

            Assert.Equal(InvalidReason.InvalidKeyString, refused.InvalidReason);
            Assert.False(refused.Entitled);
            Assert.Same(license, service.GetCurrent());
            Assert.Equal(LicenseStatusMode.Unknown, service.GetCurrent().EffectiveMode);
        }
    }
}
