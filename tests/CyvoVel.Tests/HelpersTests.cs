/*
 * Checks two VelraVia helpers: the IP sort key orders dotted addresses by number and returns
 * unparseable or out-of-range text unchanged (null gives empty), and the site-id rule refuses
 * anything but letters and digits.
 */
using System.Linq;
using VelraVia;
using Xunit;

namespace CyvoVel.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void IpSortKeyOrdersAddressesAsNumbers()
        {
            string[] sorted = new[] { "10.0.0.10", "10.0.0.9", "9.255.0.1" }.OrderBy(Helpers.ToLongIpAddressString).ToArray();
            Assert.Equal(new[] { "9.255.0.1", "10.0.0.9", "10.0.0.10" }, sorted);
            Assert.Equal("not an address", Helpers.ToLongIpAddressString("not an address"));
            Assert.Equal("1.2.3.999", Helpers.ToLongIpAddressString("1.2.3.999"));
            Assert.Equal(string.Empty, Helpers.ToLongIpAddressString(null));
        }

        /// <summary>
        /// Helpers.IsTextAllowed takes a WPF TextBox, which the tests cannot name, so the rule it
        /// forwards to is called.
        /// </summary>
        [Fact]
        public void SiteIdRefusesAllButLettersAndDigits()
        {
            Assert.False(TextRules.IsRefusedSiteText("Ab3"));
            Assert.True(TextRules.IsRefusedSiteText("a-"));
            Assert.True(TextRules.IsRefusedSiteText(" "));
        }
    }
}
