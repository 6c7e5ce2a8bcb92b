using CoreLib;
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
    }
}
