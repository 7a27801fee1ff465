using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyvoVel.Auto_Provisioning
{
    /// <summary>
    /// Interaction logic for ProfileTextUserControl.xaml
    /// </summary>
    public partial class ProfileTextUserControl : UserControl
    {
        private bool? _dialogResult;

        public ProfileTextUserControl()
        {
            InitializeComponent();
            _dialogResult = null;
            // Starts hidden, so the control appears only through Show.
            Hide();
        }

        /// <summary>
        /// Gets the return value of this modal user control.  Will be set to null until
        /// the user has pressed okay or cancel.
        /// </summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            // Setting a non-null value here also ends a pending Show wait within 500 ms.
            set { _dialogResult = value; }
        }

        /// <summary>
        /// A string containing the text provided by the user.
        /// </summary>
        public string Text
        {
            get
            {
                return txtContent.Text;
            }
        }

        /// <summary>
        /// Shows the text input modal user control with the optional header text and default text.
        /// </summary>
        /// <param name="header"></param>
        /// <param name="text"></param>
        public async Task Show(string header, string text = null)
        {
            lblBoxName.Content = header;
            txtContent.Text = (text == null) ? string.Empty : text;
            // Reset before showing, so a result left over from the last use does not end this wait
            // at once.
            _dialogResult = null;
            this.Visibility = Visibility.Visible;

            // Polls rather than blocking. The wait ends up to 500 ms after OK or Cancel, and the
            // UI stays responsive in the meantime.
            while (_dialogResult == null)
                await Task.Delay(500);
        }
        
        /// <summary>
        /// Hides the text input modal user control.
        /// </summary>
        public void Hide()
        {
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Triggered when the OK button is clicked.  Sets the result to true to indicate
        /// that the user clicked OK and hides the modal user control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            _dialogResult = true;
            Hide();
        }

        /// <summary>
        /// Triggered when the cancel button is clicked.  Sets the result to false to indicate
        /// that the user clicked cancel and hides the modal user control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            _dialogResult = false;
            Hide();
        }

        private void TxtContent_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The check runs before the new character is added and refuses input only once length
            // is already over 50, so typing can reach 51 characters. Text set from code, such as
            // the default in Show, is not limited.
            if ((sender as TextBox).Text.Length > 50)
                e.Handled = true;
        }
    }
}
