using System.Linq;
using System.Text.RegularExpressions;

namespace VelraVia
{
    /// <summary>
    /// The text rules behind <see cref="Helpers.IsTextAllowed"/> and
    /// <see cref="Helpers.ToLongIpAddressString"/>, kept apart from Helpers' WPF members.
    /// </summary>
    public static class TextRules
    {
        private static readonly Regex _regexTextNumber = new Regex("^[a-zA-Z0-9]+$");

        /// <summary>
        /// True when the text is refused, that is when it is not made only of letters and digits.
        /// </summary>
        public static bool IsRefusedSiteText(string text)
        {
            return !_regexTextNumber.IsMatch(text ?? string.Empty);
        }

        /// <summary>
        /// A sort key for an address: each octet padded to three digits, so that 10.0.0.9 sorts
        /// before 10.0.0.10. Text that is not an IPv4 address is given back as it is.
        /// </summary>
        public static string ToLongIpAddressString(string ipAddress)
        {
            string[] octets = (ipAddress ?? string.Empty).Split('.');
            if (octets.Length != 4 || !octets.All(o => byte.TryParse(o, out _))) return ipAddress ?? string.Empty;
            return string.Join(".", octets.Select(o => byte.Parse(o).ToString("000")));
        }
    }
}
