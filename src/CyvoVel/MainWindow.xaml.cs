using CyvoVel.Faq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace CyvoVel
{
    /// <summary>
    /// The start: a menu of the program's screens, a back button, the loading overlay and the
    /// message boxes every screen uses.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set before any child control is built, since their constructors call into it.
        /// </summary>
        public static MainWindow Current { get; private set; }

        public MessageBoxPanel MessageBoxPanel { get; }

        /// <summary>
        /// Whether the user last left the window maximised; large screens open maximised then.
        /// </summary>
        public bool IsWindowPreferenceMaximised { get; private set; }

        public bool IsLoading { get; set; }

        public MainWindow()
        {
            Current = this;
            MessageBoxPanel = new MessageBoxPanel(this);
            // Read before InitializeComponent, so anything built there sees the signed-in role.
            StaticVariables.UserLogin = SignIn.GetSignedInRole();
            InitializeComponent();
        }

        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            Button menu = (Button)sender;
            lblMenuDescription.Content = menu.Content;
            switch (menu.Tag.ToString())
            {
                case "single":
                    ShowScreen(new SingleFirmwareUpgrade());
                    break;
                case "batch":
                    ShowScreen(new BatchFirmwareUpgrade());
                    break;
                case "provisioning":
                    // Provisioning opens its own window and the menu stays shown, so the label
                    // keeps reading "Menu".
                    lblMenuDescription.Content = "Menu";
                    // One provisioning window at a time: it and its views share static state.
                    if (AutoSetupWindow.Current?.IsVisible == true) AutoSetupWindow.Current.Activate();
                    else new AutoSetupWindow().Show();
                    break;
                case "faq":
                    ShowScreen(BuildFaq());
                    break;
                case "network":
                    ShowScreen(new NetworkAdapterPage());
                    break;
            }
        }

        private void ShowScreen(UIElement screen)
        {
            spMenu.Visibility = Visibility.Collapsed;
            ccScreen.Content = screen;
            ccScreen.Visibility = Visibility.Visible;
            EnableBackButton();
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // Cleared before the window is reset below, so Window_StateChanged ignores that reset
            // and keeps the user's last maximised choice.
            ccScreen.Content = null;
            ccScreen.Visibility = Visibility.Collapsed;
            spMenu.Visibility = Visibility.Visible;
            btnBack.Visibility = Visibility.Collapsed;
            lblMenuDescription.Content = "Menu";
            // Puts the window back to menu sizing: restored, minimise only, no minimum size, sized
            // to its content.
            WindowState = WindowState.Normal;
            ResizeMode = ResizeMode.CanMinimize;
            MinHeight = MinWidth = 0;
            SizeToContent = SizeToContent.WidthAndHeight;
        }

        public void EnableBackButton()
        {
            btnBack.Visibility = Visibility.Visible;
            btnBack.IsEnabled = true;
        }

        public void DisableBackButton()
        {
            // The button stays visible, only greyed out.
            btnBack.IsEnabled = false;
        }

        private void Window_StateChanged(object sender, System.EventArgs e)
        {
            // Only changes made while a screen is shown count, and minimising never changes the
            // preference.
            if (WindowState != WindowState.Minimized && ccScreen.Content != null) IsWindowPreferenceMaximised = WindowState == WindowState.Maximized;
        }

        public void ShowLoading(string message = null)
        {
            IsLoading = true;
            // A null message shows "Please Wait...".
            tbLoading.Text = MessageBoxPanel.LineBreaks(message ?? "Please Wait...");
            gridLoading.Visibility = Visibility.Visible;
            loadingControl.Start();
        }

        public void HideLoading()
        {
            IsLoading = false;
            loadingControl.Stop();
            gridLoading.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each question of <see cref="Faqs.FaqList"/> as an expander holding its elements in order.
        /// </summary>
        private UIElement BuildFaq()
        {
            StackPanel panel = new StackPanel { Width = 440 };
            foreach (KeyValuePair<string, List<object>> faq in new Faqs().FaqList)
            {
                StackPanel answer = new StackPanel();
                foreach (object element in faq.Value)
                {
                    if (element is TextBlock text)
                    {
                        SetBoldText(text);
                        // A clickable element's tag must also hold "process", which is read only
                        // on click. UseShellExecute lets that be a document or link opened by its
                        // associated program.
                        if (text.Tag is Dictionary<string, string> tag && tag.TryGetValue("canClick", out string canClick) && canClick == "true")
                        {
                            text.Cursor = Cursors.Hand;
                            text.MouseLeftButtonUp += (s, e) => Process.Start(new ProcessStartInfo(tag["process"]) { UseShellExecute = true });
                        }
                    }
                    // Every list element must be a UIElement; any other type throws here.
                    answer.Children.Add((UIElement)element);
                }
                panel.Children.Add(new Expander { Header = faq.Key, Content = answer, Foreground = System.Windows.Media.Brushes.White, Margin = new Thickness(0, 4, 0, 4) });
            }
            return new ScrollViewer { Content = panel, MaxHeight = 600 };
        }

        /// <summary>
        /// Shows text between &lt;b&gt; and &lt;/b&gt; bold, without the tags.
        /// </summary>
        private static void SetBoldText(TextBlock text)
        {
            // Example: "a <b>b</b> c" gives "a ", "b" and " c", and only "b" is bold. Opening and
            // closing tags split alike, so "<b>x" also makes "x" bold.
            string[] parts = text.Text.Split(new[] { "<b>", "</b>" }, System.StringSplitOptions.None);
            // Without any tag the text and its inlines stay as they were set.
            if (parts.Length == 1) return;
            text.Inlines.Clear();
            for (int i = 0; i < parts.Length; i++)
            {
                // Odd pieces stand between an opening and a closing tag.
                text.Inlines.Add(i % 2 == 1 ? new Bold(new Run(parts[i])) : (Inline)new Run(parts[i]));
            }
        }
    }
}
