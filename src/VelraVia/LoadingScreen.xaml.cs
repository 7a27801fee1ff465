/*
 * Splash window for start-up progress. The newest instance replaces the static Current and shows
 * the app id and an optional beta badge. SetProgressBar brings the window to the front, sets the
 * caption, and animates the bar from its present value to the new one over half a second.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace VelraVia
{
    /// <summary>
    /// Interaction logic for LoadingScreen.xaml
    /// </summary>
    public partial class LoadingScreen : Window
    {
        public static LoadingScreen Current { get; set; }
        public LoadingScreen(string appId, string title = "", bool beta = false)
        {
            Current = this;
            InitializeComponent();
            WindowBlur.SetIsEnabled(this, true);
            Title = title;
            lblSoftware.Content = appId;
            if (beta) imgBeta.Visibility = Visibility.Visible;
            else imgBeta.Visibility = Visibility.Collapsed;
        }

        public void SetProgressBar(int progress, string text = "")
        {
            Activate();
            // An empty text shows the default caption; any other text gets "..." appended, so
            // "Connecting" shows "Connecting...".
            if (string.IsNullOrEmpty(text)) lblLoadingText.Content = "Loading Please Wait...";
            else lblLoadingText.Content = string.Format("{0}...", text);
            DoubleAnimation da = new DoubleAnimation()
            {
                From = pbStatus.Value,
                To = progress,
                Duration = TimeSpan.FromMilliseconds(500)
            };
            pbStatus.BeginAnimation(ProgressBar.ValueProperty, da);
        }
    }
}
