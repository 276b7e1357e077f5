using Xunit;

namespace BelveNex.SMC.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Builds()
        {
            Assert.True(true);
        }
    }
}
