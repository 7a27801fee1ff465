using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace VelraVia.MessageBox
{
    /// <summary>
    /// A modal message box with a heading, a message, an optional panel of entries
    /// (<see cref="PanelBox"/>) and an Accept button; Yes/No adds a No button. The dialog result
    /// is true when accepted and false when refused or closed.
    /// </summary>
    public class SoltedexMessageBoxV2 : Window
    {
        private readonly Button btnAccept;

        /// <summary>
        /// Entries placed here (for example <see cref="SoltedexTextEntryBoxV2"/>) show below the message.
        /// </summary>
        public StackPanel PanelBox { get; } = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };

        /// <summary>
        /// The window's height; the box sizes itself to its content until this is set.
        /// </summary>
        public double WindowHeight
        {
            get => Height;
            set { SizeToContent = SizeToContent.Width; Height = value; }
        }

        public SoltedexMessageBoxV2(string title, string message, MessageBoxOption option, double opacity)
            : this(title, title, message, option, opacity)
        {
        }

        public SoltedexMessageBoxV2(string windowTitle, string heading, string message, MessageBoxOption option = MessageBoxOption.Ok, double opacity = 0.8)
        {
            Title = windowTitle;
            SizeToContent = SizeToContent.WidthAndHeight;
            MinWidth = 320;
            MaxWidth = 600;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = new SolidColorBrush(Color.FromArgb((byte)(opacity * 255), 30, 30, 30));
            Foreground = Brushes.White;
            Topmost = true;

            btnAccept = new Button { Content = option == MessageBoxOption.YesNo ? "Yes" : "OK", MinWidth = 80, Margin = new Thickness(4), IsDefault = true };
            btnAccept.Click += (s, e) => DialogResult = true;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(btnAccept);
            if (option == MessageBoxOption.YesNo)
            {
                Button btnNo = new Button { Content = "No", MinWidth = 80, Margin = new Thickness(4), IsCancel = true };
                btnNo.Click += (s, e) => DialogResult = false;
                buttons.Children.Add(btnNo);
            }

            StackPanel body = new StackPanel { Margin = new Thickness(16) };
            body.Children.Add(new TextBlock { Text = heading, FontSize = 16, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 8), Foreground = Brushes.White });
            body.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White });
            body.Children.Add(PanelBox);
            body.Children.Add(buttons);
            Content = body;
            PanelBox.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((s, e) => ValidateAcceptBtn()));
        }

        /// <summary>
        /// Enables Accept only when every entry in <see cref="PanelBox"/> matches its pattern.
        /// </summary>
        public void ValidateAcceptBtn()
        {
            btnAccept.IsEnabled = PanelBox.Children.OfType<SoltedexTextEntryBoxV2>().All(x => x.IsValid);
        }

        /// <summary>
        /// Shows the box modally once the caller's pending work has run, and gives its result.
        /// </summary>
        public async Task<bool?> ShowDialogAsync()
        {
            await Task.Yield();
            return ShowDialog();
        }
    }
}
