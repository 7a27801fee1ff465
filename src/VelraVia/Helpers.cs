/*
 * Static helpers for the WPF app: field validators, window and DataGrid lookups, local IPv4
 * lookup, enum description reading, bit packing and version parsing. Every validator that takes a
 * field name returns true on success. On failure it shows a message box dialog naming that field
 * and then returns false, so callers need only stop on false. IsValidEmail and DomainMapper share
 * the static invalid flag: DomainMapper sets it during the regex replace, and IsValidEmail clears
 * it at the start of each call and reads it afterwards. IsTextAllowed and ToLongIpAddressString
 * pass straight through to TextRules.
 */
using VelraVia.MessageBox;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace VelraVia
{
    public static class Helpers
    {
        private static readonly Regex _regexTextNumber = new Regex("[a-zA-Z0-9]+");
        /// <summary>
        /// Matches any single character outside 0-9, so IsMatch is true as soon as the typed text
        /// holds a non-digit.
        /// </summary>
        private static readonly Regex _regexNotDigit = new Regex("[^0-9]"); //regex that matches disallowed text

        // T is a Window type. The constraint names no WPF type, so that Helpers also loads where
        // the WPF runtime is absent (the tests), since a type loads its methods' constraints.
        public static bool IsWindowOpen<T>(string name = "") where T : class
        {
            try
            {
                // With a name, a window of type T counts only if its Name matches exactly. A null
                // Application.Current, or a T that is not a Window, throws inside the try and is
                // turned into false.
                return string.IsNullOrEmpty(name) ? Application.Current.Windows.OfType<T>().Any() : Application.Current.Windows.OfType<T>().Any(w => (w as Window).Name.Equals(name));
            }
            catch (Exception)
            {
                return false; //attempted cross thread operation could be happening so just return false
            }
        }

        public static IEnumerable<T> GetWindows<T>(string name = "") where T : class
        {
            // A missing or blank name gives null rather than an empty sequence, so callers must
            // check the result for null before enumerating it.
            if (string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace(name)) return null;
            return Application.Current.Windows.OfType<T>().Where(w => (w as Window).Name.Equals(name));
        }

        /// <summary>
        /// Packs eight flags per byte, least significant bit first: flag i goes to byte i/8 at bit
        /// i%8. For example, {true, false, true} gives the single byte 5, and ten flags need 2
        /// bytes.
        /// </summary>
        public static byte[] PackBoolsInByteArray(bool[] bools)
        {
            var length = bools.Length;
            var byteCount = length >> 3;
            // Rounds up, because a partial final group of flags still needs a byte. For 10 flags,
            // 10 >> 3 is 1 and 10 & 7 is 2, giving 2 bytes.
            if ((length & 0x7) != 0) byteCount++;
            var bytes = new byte[byteCount];
            for (var i = 0; i < bools.Length; ++i)
                if (bools[i])
                    bytes[i >> 3] |= (byte)(1 << (i & 7));
            return bytes;
        }

        /// <summary>
        /// Collects the Description text of each declared member of an enum type, in the order
        /// Enum.GetNames gives them. Members without the attribute add nothing, so the list can be
        /// shorter than the enum.
        /// </summary>
        public static IEnumerable<string> GetDescriptions(Type type)
        {
            var descriptions = new List<string>();
            //Get list of names that this Enum has declared
            string[] names = Enum.GetNames(type);
            foreach (string name in names)
            {
                FieldInfo fi = type.GetField(name);
                object[] attributes = fi.GetCustomAttributes(typeof(DescriptionAttribute), true);
                foreach (DescriptionAttribute attribute in attributes)
                    descriptions.Add(attribute.Description);
            }
            return descriptions;
        }

        public static bool IsDebug()
        {
            // A debug build marks its assembly with DebuggableAttribute, with JIT optimisation off
            // and tracking on. If the attribute is missing or there is more than one, the result
            // is false.
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(DebuggableAttribute), false);
            if (attributes != null && attributes.Length == 1)
            {
                var debuggableAttribute = attributes[0] as DebuggableAttribute;
                return debuggableAttribute.IsJITOptimizerDisabled && debuggableAttribute.IsJITTrackingEnabled;
            }
            return false;
        }

        public static void DebugErrorsToLogFile(Assembly assembly, Exception ex, string[] extraExceptions = null)
        {
            try
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Extension method that returns the first Description attribute on the enum value's field,
        /// or the value's name when the field has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes != null && attributes.Length > 0) return attributes[0].Description;
            else return value.ToString();
        }

        public static bool ValidateIPv4(string propertyName, string ipString)
        {
            if (string.IsNullOrWhiteSpace(ipString))
            {
                new SoltedexMessageBoxV2("IP Address Formatting Error", string.Format("{0} cannot be empty!", propertyName), MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }

            var splitValues = ipString.Split('.');

            if (splitValues.Length != 4)
            {
                new SoltedexMessageBoxV2("IP Address Formatting Error", string.Format("{0} format is not a valid!\r\nExample [192.168.1.100]",
                    propertyName), MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }

            for (int i = 0; i < splitValues.Length; i++)
            {
                // This catches parts such as "0001", which byte.TryParse would accept, and reports
                // them with the format message rather than the range message.
                if (splitValues[i].Length > 3)
                {
                    new SoltedexMessageBoxV2("IP Address Formatting Error", string.Format("{0} format is not a valid!\r\nExample [192.168.1.100]",
                        propertyName), MessageBoxOption.OK, 0.8).ShowDialog();
                    return false;
                }
            }

            // byte.TryParse enforces 0-255 and rejects empty parts, so "1..2.3", which splits into
            // four parts, fails here.
            var checkByte = splitValues.All(r => byte.TryParse(r, out _));

            if (!checkByte)
            {
                new SoltedexMessageBoxV2("IP Address Formatting Error", string.Format("{0} requires values between [0 - 255]", propertyName),
                    MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }

            return checkByte;
        }

        public static bool ValidateComboBox(string propertyName, int selectedIndex, int indexLimit = 0)
        {
            // With the default limit of 0, a SelectedIndex of -1 (nothing selected) fails; a
            // larger limit also rejects the first items in the list.
            if (selectedIndex < indexLimit)
            {
                new SoltedexMessageBoxV2("Drop-down Menu Selection ", string.Format("{0} has no value!", propertyName),
                    MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
            return true;
        }

        public static bool ValidateText(string propertyName, string value)
        {
            // A null, empty or all-whitespace value fails after trimming; the value passed in is
            // not changed.
            if (value == null || string.IsNullOrEmpty(value.Trim()))
            {
                new SoltedexMessageBoxV2("Text Formatting Error", string.Format("{0} cannot be empty!", propertyName),
                    MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
            return true;
        }

        public static bool ValidateWhiteSpace(string propertyName, string value)
        {
            // Gives the same result as ValidateText, because once the value is trimmed the
            // whitespace test and the emptiness test agree.
            if (value == null || string.IsNullOrWhiteSpace(value.Trim()))
            {
                new SoltedexMessageBoxV2("Text Formatting Error", string.Format("{0} cannot be empty!", propertyName),
                    MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
            return true;
        }

        public static bool IsPhoneNumber(string propertyName, string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                new SoltedexMessageBoxV2("Phone Number Formatting Error", string.Format("{0} cannot be empty!", propertyName),
                    MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }

            // Accepts only a plus sign followed by exactly nine digits, such as "+123456789";
            // spaces, dashes or any other length fail.
            var assess = Regex.Match(number, @"^(\+[0-9]{9})$").Success;
            if (!assess)
            {
                new SoltedexMessageBoxV2("Phone Number Formatting Error", string.Format("{0} is not in a valid telephone number format!", propertyName),
                    MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
            return assess;
        }

        public static bool IsNumber(string propertyName, string number)
        {
            // The text must be a whole number, as its callers convert it with Convert.ToInt32; "1.5"
            // or "-" is refused.
            Regex regex = new Regex("[^0-9.-]+");
            // The character regex also refuses spaces that int.TryParse would otherwise allow, so
            // " 5" fails. int.TryParse then refuses values outside Int32, such as "99999999999".
            if (string.IsNullOrEmpty(number) || string.IsNullOrWhiteSpace(number) || regex.IsMatch(number) || !int.TryParse(number, out _))
            {
                new SoltedexMessageBoxV2("Number Formatting Error", string.Format("{0} is not in a valid numbering format!", propertyName),
                    MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
            return true;
        }

        public static bool VerifyLength(string propertyName, string value, int validLength)
        {
            // Length is measured on the untrimmed value, so "ab " counts as three characters. A
            // blank value fails even when its length matches.
            if (value == null || string.IsNullOrEmpty(value.Trim()) || value.Length != validLength)
            {
                new SoltedexMessageBoxV2("Insufficient characters", string.Format("{0} requires a length of " + validLength + " characters in order to be valid!", propertyName),
                    MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Written by DomainMapper when a domain cannot be converted and read by IsValidEmail.
        /// Being static, it is shared by all calls.
        /// </summary>
        private static bool invalid = false;

        public static bool IsValidEmail(string propertyName, string strIn)
        {
            invalid = false;
            if (string.IsNullOrEmpty(strIn))
            {
                new SoltedexMessageBoxV2("Email Formatting Error", string.Format("{0} cannot be empty!", propertyName),
                    MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }

            // Use IdnMapping class to convert Unicode domain names.
            try
            {
                // Replaces everything after the first '@' with its ASCII form, so a Unicode domain
                // can pass the ASCII-only pattern below. The replace is limited to 200 ms.
                strIn = Regex.Replace(strIn, @"(@)(.+)$", DomainMapper, RegexOptions.None, TimeSpan.FromMilliseconds(200));
            }
            catch (RegexMatchTimeoutException)
            {
                new SoltedexMessageBoxV2("Email Formatting Error", string.Format("{0} validation error!", propertyName),
                    MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }

            // The flag is read only after the replace has finished, because DomainMapper sets it
            // from inside that replace.
            if (invalid)
            {
                new SoltedexMessageBoxV2("Email Formatting Error", string.Format("{0} validation error!", propertyName),
                    MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }

            // Return true if strIn is in valid e-mail format.
            try
            {
                // The local part is either a quoted string or starts and ends with a letter or
                // digit, with no two dots in a row. The domain is either a bracketed dotted IPv4
                // address or dot-separated labels ending in a 2 to 24 character last label. Case
                // is ignored and the match is limited to 250 ms.
                var validity = Regex.IsMatch(strIn, @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                                                    @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                if (!validity)
                {
                    new SoltedexMessageBoxV2("Email Formatting Error", string.Format("{0} validation error!", propertyName),
                        MessageBoxOption.OK, 0.8).ShowDialog();
                }
                return validity;
            }
            catch (RegexMatchTimeoutException)
            {
                new SoltedexMessageBoxV2("Email Formatting Error", string.Format("{0} validation error!", propertyName),
                    MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Called by Regex.Replace for the match, where group 1 is the '@' and group 2 is the rest.
        /// A domain that IdnMapping rejects sets invalid and is returned unchanged.
        /// </summary>
        private static string DomainMapper(Match match)
        {
            // IdnMapping class with default property values.
            IdnMapping idn = new IdnMapping();

            string domainName = match.Groups[2].Value;
            try
            {
                domainName = idn.GetAscii(domainName);
            }
            catch (ArgumentException)
            {
                invalid = true;
            }
            return match.Groups[1].Value + domainName;
        }

        /// <summary>
        /// Used for an octet box: typed text is allowed only if it is all digits and the box's text
        /// with it inserted at the caret still parses as a byte. For example, typing "5" after "25"
        /// gives "255" and passes, while "6" gives "256" and fails.
        /// </summary>
        public static bool IsIpAddressTextAllowed(TextBox textBox, string text)
        {
            bool allowed = false;
            if (!_regexNotDigit.IsMatch(text))
            {
                byte result = 0;
                // A selection is cleared before the check, since the typed text will replace it.
                // This changes the box even when the text is then refused.
                if (textBox.SelectedText.Length > 0)
                {
                    // selection contains what's about to be replaced
                    textBox.SelectedText = "";
                }
                string newText = textBox.Text.Insert(textBox.CaretIndex, text);

                if (byte.TryParse(newText, out result))
                {
                    allowed = true;
                }
            }

            return allowed;
        }

        /// <summary>
        /// Meant for PreviewTextInput's Handled: true when the text is refused (see <see cref="TextRules.IsRefusedSiteText"/>).
        /// </summary>
        public static bool IsTextAllowed(TextBox textBox, string text)
        {
            return TextRules.IsRefusedSiteText(text);
        }

        /// <summary>
        /// A sort key for an address (see <see cref="TextRules.ToLongIpAddressString"/>).
        /// </summary>
        public static string ToLongIpAddressString(string ipAddress)
        {
            return TextRules.ToLongIpAddressString(ipAddress);
        }

        /// <summary>
        /// The row container of the item at index, brought into view first when virtualised away.
        /// </summary>
        public static DataGridRow GetRow(DataGrid grid, int index)
        {
            // A row removed by virtualisation has no container. UpdateLayout and ScrollIntoView
            // realise it so that the second lookup can find it.
            DataGridRow row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                grid.UpdateLayout();
                grid.ScrollIntoView(grid.Items[index]);
                row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }

        public static DataGridRow GetSelectedRow(DataGrid grid)
        {
            // The cast result is null when the selected row has no realised container.
            return (DataGridRow)grid.ItemContainerGenerator.ContainerFromItem(grid.SelectedItem);
        }

        /// <summary>
        /// The cell of a row at a column index, or null when the row is not realised.
        /// </summary>
        public static DataGridCell GetCell(DataGrid grid, DataGridRow row, int column)
        {
            if (row == null) return null;
            // The presenter exists only once the row's template is in place. Scrolling the cell's
            // column into view realises it, and presenter?. turns a presenter that is still
            // missing into a null cell.
            DataGridCellsPresenter presenter = FindVisualChild<DataGridCellsPresenter>(row);
            if (presenter == null)
            {
                grid.ScrollIntoView(row.Item, grid.Columns[column]);
                presenter = FindVisualChild<DataGridCellsPresenter>(row);
            }
            return (DataGridCell)presenter?.ItemContainerGenerator.ContainerFromIndex(column);
        }

        /// <summary>
        /// Depth-first search that returns the first T met, testing each child before that child's
        /// own descendants.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject parent) where T : class
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found) return found;
                T descendant = FindVisualChild<T>(child);
                if (descendant != null) return descendant;
            }
            return null;
        }

        public static IPAddress GetLocalIPAddress()
        {
            // Returns the first IPv4 address in the order the host's DNS entry lists them,
            // skipping IPv6, and throws when there is none.
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip;
                }
            }
            throw new Exception("Local IP Address Not Found!");
        }

        /// <summary>
        /// Same lookup but keeps every IPv4 address; when there are none the result is an empty
        /// list, not an exception.
        /// </summary>
        public static List<IPAddress> GetLocalIPAddresses()
        {
            List<IPAddress> localIPAddresses = new List<IPAddress>();
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    localIPAddresses.Add(ip);
                }
            }
            return localIPAddresses;
        }

        /// <summary>
        /// Tries the text before the first underscore as a dotted version, so "2.1.7_beta" gives
        /// 2.1.7. If that parse throws, the whole input is split on colons and prefixed with "0.",
        /// so "3:4" gives 0.3.4. Empty input, or a colon form that also fails, gives null.
        /// </summary>
        public static Version ParseVersion(string input)
        {
            try
            {
                if (string.IsNullOrEmpty(input))
                {
                    return null;
                }

                var splitString = input.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);

                try
                {
                    // An input made only of underscores leaves no parts, and the method returns
                    // null without trying the colon form.
                    if (splitString != null && splitString.Length != 0)
                    {
                        var version = Version.Parse(splitString[0]);
                        Console.WriteLine("Converted {0} to {1}.", input, version);
                        return version;
                    }
                }
                catch
                {
                    // Reached on any exception from the first parse. The outer catches print this
                    // second parse's failure and fall through to null.
                    splitString = input.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                    if (splitString != null && splitString.Length != 0)
                    {
                        var version = Version.Parse(string.Format("0.{0}", string.Join(".", splitString)));
                        Console.WriteLine("Converted {0} to {1}.", input, version);
                        return version;
                    }
                }

            }
            catch (ArgumentNullException)
            {
                Console.WriteLine("Error: String to be parsed is null.");
            }
            catch (ArgumentOutOfRangeException)
            {
                Console.WriteLine("Error: Negative value in '{0}'.", input);
            }
            catch (ArgumentException)
            {
                Console.WriteLine("Error: Bad number of components in '{0}'.", input);
            }
            catch (FormatException)
            {
                Console.WriteLine("Error: Non-integer value in '{0}'.", input);
            }
            catch (OverflowException)
            {
                Console.WriteLine("Error: Number out of range in '{0}'.", input);
            }
            return null;
        }
    }
}
