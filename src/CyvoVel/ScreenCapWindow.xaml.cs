using System.Windows;
using System.Windows.Media;

namespace CyvoVel
{
    /// <summary>
    /// Shows a device's screen as captured over adb, with a message over it while waiting.
    /// </summary>
    public partial class ScreenCapWindow : Window
    {
        public ScreenCapWindow()
        {
            InitializeComponent();
        }

        public bool IsLoading { get; private set; }

        public ImageSource DeviceScreenCapture
        {
            set { deviceImg.Source = value; }
        }

        public void ShowLoading(string message)
        {
            IsLoading = true;
            tbLoading.Text = message;
            gridLoading.Visibility = Visibility.Visible;
        }

        public void HideLoading()
        {
            IsLoading = false;
            gridLoading.Visibility = Visibility.Collapsed;
        }
    }
}
