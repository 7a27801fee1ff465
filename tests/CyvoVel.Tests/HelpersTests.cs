using System.Linq;
using VelraVia;
using Xunit;

namespace CyvoVel.Tests
{
    /// <summary>
    /// Helpers itself cannot load here (its generic members are constrained to WPF's Window), so
    /// the rules it forwards to are tested in TextRules.
    /// </summary>
    public class HelpersTests
    {
        [Fact]
        public void IpSortKeyOrdersAddressesAsNumbers()
        {
            string[] sorted = new[] { "10.0.0.10", "10.0.0.9", "9.255.0.1" }.OrderBy(TextRules.ToLongIpAddressString).ToArray();
            Assert.Equal(new[] { "9.255.0.1", "10.0.0.9", "10.0.0.10" }, sorted);
            Assert.Equal("not an address", TextRules.ToLongIpAddressString("not an address"));
            Assert.Equal("1.2.3.999", TextRules.ToLongIpAddressString("1.2.3.999"));
            Assert.Equal(string.Empty, TextRules.ToLongIpAddressString(null));
        }

        [Fact]
        public void SiteIdRefusesAllButLettersAndDigits()
        {
            Assert.False(TextRules.IsRefusedSiteText("Ab3"));
            Assert.True(TextRules.IsRefusedSiteText("a-"));
            Assert.True(TextRules.IsRefusedSiteText(" "));
        }
    }
}
