using CoreLib;
using Seldevel.Licensing;
using Xunit;
using static CoreLib.DockingPaneCollection;

namespace Tests
{
    public class LicenceKeyTests
    {
        [Theory]
        [InlineData(null, MemoryResolver.InvalidLength)]
        [InlineData("!!!!-????-....-****", MemoryResolver.InvalidLength)]
        public void MadeUpKeysOfTheWrongLengthAreRefused(string text, MemoryResolver status)
        {
            var key = DockingPaneCollection.Parse(text);
            Assert.Equal(status, key.Status);
            Assert.False(key.IsValid);
        }

        [Fact]
        public void AMadeUpKeyOfTheRightLengthFailsItsChecks()
        {
            var key = DockingPaneCollection.Parse("abcd-efgh-jkmn-pqrs");
            Assert.False(key.IsValid);
            Assert.Contains(key.Status, new[] { MemoryResolver.InvalidFormat, MemoryResolver.InvalidChecksum });
        }

        [Fact]
        public void TheStoredLicenceRecordReadsBackWhatWasWritten()
        {
            var written = new FunctionQueue { Email = "user@example.org", ProductType = LicenseStatusMode.Standard };
            written.DisableDatabase("edition=Standard", "c2lnbmF0dXJl");

            var read = new FunctionQueue();
            read.DisableDatabase(written.AllocateFile(), written.FindXmlFile());
            read.UncheckPane(written.QuoteBookmark());

            Assert.Equal(written.PluginKey, read.PluginKey);
            Assert.Equal("user@example.org", read.Email);
            Assert.Equal(LicenseStatusMode.Standard, read.ProductType);
        }
    }
}
