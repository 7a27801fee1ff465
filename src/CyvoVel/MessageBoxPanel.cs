using System.Threading.Tasks;
using System.Windows;
using VelraVia.MessageBox;

namespace CyvoVel
{
    /// <summary>
    /// The message boxes of a window (MainWindow, AutoSetupWindow). Messages use "\r" as line break.
    /// </summary>
    public class MessageBoxPanel
    {
        private readonly Window _owner;

        public MessageBoxPanel(Window owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Shows a message and returns at once; the box is modal, so its buttons can close it.
        /// </summary>
        public void ShowMessageBox(string title, string message, MessageBoxButton? button = null)
        {
            _ = Create(title, message, button).ShowDialogAsync();
        }

        /// <summary>
        /// Shows a message and gives true when the user answers Yes or OK.
        /// </summary>
        public Task<bool?> ShowDialogMessageBox(string title, string message, MessageBoxButton? button = null)
        {
            return Create(title, message, button).ShowDialogAsync();
        }

        private SoltedexMessageBoxV2 Create(string title, string message, MessageBoxButton? button)
        {
            MessageBoxOption option = (button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel || button == MessageBoxButton.OKCancel) ? MessageBoxOption.YesNo : MessageBoxOption.Ok;
            SoltedexMessageBoxV2 box = new SoltedexMessageBoxV2(_owner.Title, title, LineBreaks(message), option, 0.8);
            if (_owner.IsLoaded) box.Owner = _owner;
            return box;
        }

        internal static string LineBreaks(string text)
        {
            return text?.Replace("\r\n", "\n").Replace('\r', '\n');
        }
    }
}
