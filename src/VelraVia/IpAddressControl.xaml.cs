/*
 * Edits an IPv4 address as four text boxes, one per byte, which the handlers tell apart by their
 * Tag strings "1" to "4". Assigning IpAddress or IpAddress_ToString stores the address and writes
 * its bytes into the boxes without raising any event. When a box gains focus it is emptied and its
 * text is kept in textBeforeFocus. Typed characters are filtered by
 * Helpers.IsIpAddressTextAllowed, and any accepted one sets textChanged. On losing keyboard focus,
 * the box gets its old text back if nothing was accepted; otherwise the address is rebuilt from
 * all four boxes and IpAddressUpdated is raised.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelraVia
{
    /// <summary>
    /// Interaction logic for IpAddressControl.xaml
    /// </summary>
    public partial class IpAddressControl : UserControl
    {
        #region Constructors
        private IPAddress _IpAddress = new IPAddress(new byte[] { 0, 0, 0, 0 });

        /// <summary>
        ///     Create a new instance of the IpAddressControl dialog.
        /// </summary>
        public IpAddressControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Carries the address rebuilt in IpAddressLostFocus to IpAddressUpdated handlers.
        /// </summary>
        public class IpAddressEventArgs : EventArgs
        {
            public IpAddressEventArgs(IPAddress ip)
            {
                IP = ip;
            }

            public IPAddress IP { get; set; }
        }
        #endregion

        #region Events        
        /// <summary>
        ///     Raises the IpAddressUpdated event.
        /// </summary>
        /// <param name="e">Event arguments for the IpAddressUpdated event.</param>
        protected virtual void OnIpAddressUpdated(IpAddressEventArgs e)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            EventHandler<IpAddressEventArgs> handler = IpAddressUpdated;
            handler?.Invoke(this, e);
        }

        /// <summary>
        ///     Event to raise when the IP address is updated.
        /// </summary>
        public event EventHandler<IpAddressEventArgs> IpAddressUpdated;
        #endregion

        #region Properties
        /// <summary>
        ///     The current IP address.
        /// </summary>
        public IPAddress IpAddress
        {
            get => _IpAddress;
            set
            {
                _IpAddress = value;
                var addressBytes = value.GetAddressBytes();

                txtNetworkIp0.Text = addressBytes[0].ToString();
                txtNetworkIp1.Text = addressBytes[1].ToString();
                txtNetworkIp2.Text = addressBytes[2].ToString();
                txtNetworkIp3.Text = addressBytes[3].ToString();
            }
        }

        public string IpAddress_ToString
        {
            get => _IpAddress.ToString();
            set
            {
                // Blank or whitespace-only text is ignored and the current address is kept.
                if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                else
                {
                    // Text that does not parse is dropped without notice. A parsed address fills
                    // the boxes the same way the IpAddress setter does, again with no event.
                    if (System.Net.IPAddress.TryParse(value, out var ip))
                    {
                        _IpAddress = ip;
                        var addressBytes = ip.GetAddressBytes();
                        txtNetworkIp0.Text = addressBytes[0].ToString();
                        txtNetworkIp1.Text = addressBytes[1].ToString();
                        txtNetworkIp2.Text = addressBytes[2].ToString();
                        txtNetworkIp3.Text = addressBytes[3].ToString();
                    }
                }
            }
        }
        #endregion

        #region Methods
        private void IpAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text == "." || e.Text == "\r")
            {
                switch ((sender as TextBox).Tag.ToString())
                {
                    case "1":
                        txtNetworkIp1.Focus();
                        txtNetworkIp1.SelectAll();
                        break;
                    case "2":
                        txtNetworkIp2.Focus();
                        txtNetworkIp2.SelectAll();
                        break;
                    case "3":
                        txtNetworkIp3.Focus();
                        txtNetworkIp3.SelectAll();
                        break;
                    case "4":
                        break;
                }
                e.Handled = true;
            }
            else
            {
                // Rejected characters are swallowed. textChanged is only ever raised here, never
                // lowered, so one accepted character counts as an edit until GotFocus resets it.
                e.Handled = !Helpers.IsIpAddressTextAllowed((sender as TextBox), e.Text);
                if (!textChanged)
                {
                    textChanged = !e.Handled;
                }
            }
        }
        #region GotFocus/LostFocus
        /// <summary>
        /// Shared by GotFocus and IpAddressLostFocus: the text a box had before it was cleared, and
        /// whether any character was accepted since then.
        /// </summary>
        private string textBeforeFocus;
        private bool textChanged;
        private void IpAddress_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void IpAddress_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IpAddressLostFocus(sender);
        }

        private void IpAddressLostFocus(object sender)
        {
            if (sender is TextBox textbox)
            {
                if (textChanged == false)
                {
                    // GotFocus emptied the box, so with no accepted input this puts the earlier
                    // value back and leaves the address and the event untouched.
                    textbox.Text = textBeforeFocus;
                }
                else
                {
                    // Change the value
                    textbox.Text = textbox.Text.Length > 0 ? Convert.ToByte(textbox.Text).ToString() : "0";
                    // The line above strips leading zeros by a byte round-trip ("007" becomes "7")
                    // and turns an empty box into "0". The address is then rebuilt from all four
                    // boxes, not just the edited one, and handlers are told.
                    _IpAddress = new IPAddress(new[] { Convert.ToByte(txtNetworkIp0.Text), Convert.ToByte(txtNetworkIp1.Text), Convert.ToByte(txtNetworkIp2.Text), Convert.ToByte(txtNetworkIp3.Text) });
                    OnIpAddressUpdated(new IpAddressEventArgs(_IpAddress));
                }
            }
        }

        /// <summary>
        /// Space is swallowed here and again on key up, so it neither types a character nor
        /// triggers navigation.
        /// </summary>
        private void IpAddress_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Navigation runs on key up, after the key has already moved the caret or deleted a
        /// character. Backspace or Left with the caret at the start moves to the previous box:
        /// Backspace puts the caret at its end, while Left selects all of it. Right at the end
        /// selects the next box. Box "1" has no previous box and box "4" no next one, so those keys
        /// match no case there.
        /// </summary>
        private void IpAddress_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Back)
            {
                var textbox = sender as TextBox;
                if (e.Key == Key.Back)
                {
                    if (textbox.CaretIndex == 0)
                    {
                        switch ((sender as TextBox).Tag.ToString())
                        {
                            case "2":
                                txtNetworkIp0.Focus();
                                txtNetworkIp0.CaretIndex = txtNetworkIp0.Text.Length;
                                break;
                            case "3":
                                txtNetworkIp1.Focus();
                                txtNetworkIp1.CaretIndex = txtNetworkIp1.Text.Length;
                                break;
                            case "4":
                                txtNetworkIp2.Focus();
                                txtNetworkIp2.CaretIndex = txtNetworkIp2.Text.Length;
                                break;
                        }
                    }
                }
                else if (e.Key == Key.Left)
                {
                    if (textbox.CaretIndex == 0)
                    {
                        switch ((sender as TextBox).Tag.ToString())
                        {
                            case "2":
                                txtNetworkIp0.Focus();
                                txtNetworkIp0.SelectAll();
                                break;
                            case "3":
                                txtNetworkIp1.Focus();
                                txtNetworkIp1.SelectAll();
                                break;
                            case "4":
                                txtNetworkIp2.Focus();
                                txtNetworkIp2.SelectAll();
                                break;
                        }
                    }
                }
                else if (e.Key == Key.Right)
                {
                    if (textbox.CaretIndex == textbox.Text.Length)
                    {
                        switch ((sender as TextBox).Tag.ToString())
                        {
                            case "1":
                                txtNetworkIp1.Focus();
                                txtNetworkIp1.SelectAll();
                                break;
                            case "2":
                                txtNetworkIp2.Focus();
                                txtNetworkIp2.SelectAll();
                                break;
                            case "3":
                                txtNetworkIp3.Focus();
                                txtNetworkIp3.SelectAll();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clearing the box lets the user type a fresh value at once. The old text is kept so
        /// IpAddressLostFocus can restore it, and textChanged starts false for this visit.
        /// </summary>
        private void IpAddress_GotFocus(object sender, RoutedEventArgs e)
        {
            textChanged = false;
            textBeforeFocus = (sender as TextBox).Text;
            (sender as TextBox).Text = string.Empty;
        }
        #endregion
        #endregion
    }
}
