/*
 * Code-behind for a WPF view that shows one message with its send time, the resident's name and
 * room, the message text, and sent, received and read icons. The constructor fills the controls,
 * and UpdateMessageStatusView later refreshes only the icons. Once the view is laid out, the
 * Loaded handler measures the text and caps tall messages at a fixed height with an expand
 * control. The click handler then switches between that capped height and the full height.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace VelraVia
{
    /// <summary>
    /// Interaction logic for MessageStatusView.xaml
    /// </summary>
    public partial class MessageStatusView
    {
        public object Data { get; set; }
        private int _iD;
        public int ID
        {
            get { return _iD; }
            set { _iD = value; }
        }

        public MessageStatusView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// residentList is keyed by room, and each inner dictionary must hold FirstName and
        /// Surname. Any exception, including a missing inner key, is swallowed, so the controls
        /// after the failing step keep their XAML values.
        /// </summary>
        public MessageStatusView(DateTime sentOn, string room, bool sent, bool received, bool read,
            string message, DateTime? readOn, Dictionary<string, Dictionary<string, string>> residentList,
            int messageId)
        {
            InitializeComponent();
            try
            {
                ID = messageId;
                // The pattern gives 12-hour time with AM/PM, then the day, the abbreviated month
                // name and a two-digit year.
                lblTime.Content = sentOn.ToString("h:mm tt d/MMM/yy");
                if (residentList != null && residentList.ContainsKey(room))
                {
                    lblName.Content =
                        $"{residentList[room]["FirstName"]} " +
                        $"{residentList[room]["Surname"]}";
                    lblPlot.Content = $"({room})";
                }
                else
                {
                    lblName.Content = string.Empty;
                    lblPlot.Content = room;
                }

                // A flag that is set shows its icon at full opacity, and a flag that is clear dims
                // it to 0.3.
                imgSent.Opacity = sent ? 1.0 : 0.3;
                imgReceived.Opacity = received ? 1.0 : 0.3;
                imgRead.Opacity = read ? 1.0 : 0.3;
                txtMessage.Text = message;
                // The read tooltip is replaced only when readOn has a value and read is true, and
                // otherwise it keeps its XAML text.
                if (readOn != null)
                {
                    if (read)
                    {
                        imgRead.ToolTip = read
                        ? $"Read Status (Read On {((DateTime)readOn).ToString("d/MMM/yy")} at {((DateTime)readOn).ToString("h:mm tt")})"
                        : "Read Status";
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // This subscription sits outside the try, so the height check still runs if filling
            // the controls failed.
            this.Loaded += MessageStatusView_Loaded;
        }

        public void UpdateMessageStatusView(bool sent, bool received, bool read)
        {
            try
            {
                imgSent.Opacity = sent ? 1.0 : 0.3;
                imgReceived.Opacity = received ? 1.0 : 0.3;
                imgRead.Opacity = read ? 1.0 : 0.3;
            }
            catch (Exception)
            {
                // ignored
            }
            this.Loaded += MessageStatusView_Loaded;
        }

        /// <summary>
        /// ActualHeight is only meaningful after layout, which is why this check waits for Loaded.
        /// Text taller than 64 pins the grid to 74. NaN lets the grid size itself to its content.
        /// </summary>
        private void MessageStatusView_Loaded(object sender, RoutedEventArgs e)
        {
            if (txtMessage.ActualHeight > 64)
            {
                gridMessage.Height = 64 + 10;
                expandMessage.Visibility = Visibility.Visible;

                gridMessage.VerticalAlignment = VerticalAlignment.Top;
                gridMessage.Margin = new Thickness(10, 5, 5, 0);
            }
            else
            {
                gridMessage.Height = double.NaN;
                expandMessage.Visibility = Visibility.Hidden;

                gridMessage.VerticalAlignment = VerticalAlignment.Center;
                gridMessage.Margin = new Thickness(10, 5, 5, 0);
            }
        }

        /// <summary>
        /// When the text is taller than 64 and the expander is showing, the click expands the grid
        /// to full height and hides the expander. Otherwise tall text is capped at 74 again.
        /// </summary>
        private void ExpandMessageText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (txtMessage.ActualHeight > 64 && expandMessage.Visibility == Visibility.Visible)
            {
                gridMessage.Height = double.NaN;
                expandMessage.Visibility = Visibility.Hidden;
            }
            else
            {
                if (txtMessage.ActualHeight > 64)
                {
                    gridMessage.Height = 64 + 10;
                    expandMessage.Visibility = Visibility.Visible;
                    gridMessage.Margin = new Thickness(10, 5, 5, 0);
                }
                else
                {
                    gridMessage.Height = double.NaN;
                    gridMessage.Margin = new Thickness(10, 5, 5, 0);
                }
            }
        }
    }
}
