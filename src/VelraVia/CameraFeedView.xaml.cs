/*
 * Shows one camera feed as a row that switches between a read-only display and an edit panel, and
 * reports saves and removals to its owner through two events that carry the feed's id. FeedInfo
 * holds the stored values, and the text boxes act as a working copy. Save validates the boxes and
 * writes them back to FeedInfo; Cancel refills the boxes from it. The door toggle keeps
 * FeedInfo.isDoor in step with the enabled state of the door fields, and Save checks those fields
 * only while that flag is set. Edit opens the panel and unlocks the name and address boxes, and
 * Save and Cancel both lock and close them again.
 */
using VelraVia.MessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace VelraVia
{
    /// <summary>
    /// Interaction logic for CameraFeedView.xaml
    /// </summary>
    public partial class CameraFeedView : UserControl
    {
        /// <summary>
        /// The stored values of the feed; a door port or door number of -1 means none was given.
        /// </summary>
        public class FeedInfo
        {
            public int FeedID { get; set; }
            public Uri Uri { get; set; }
            public string Description { get; set; }
            public string DoorIpAddress { get; set; }
            public int DoorNumber { get; set; }
            public int DoorPort { get; set; }
            public bool isDoor { get; set; }
        }

        /// <summary>
        /// Assigned only by the constructors, after which the handlers change its properties in
        /// place, so the same object is always the one the events refer to.
        /// </summary>
        public FeedInfo Feed { get; private set; }
        /// <summary>
        /// Raised after a successful Save with the feed's id and after Cancel with -999, so a
        /// handler tells a save from a cancel by that value.
        /// </summary>
        public event EventHandler<int> EditButtonClicked;
        public event EventHandler<int> RemoveButtonClicked;
        /// <summary>
        /// Copying the delegate to a local before the null check means a handler removed in between
        /// cannot leave a null delegate being invoked.
        /// </summary>
        protected virtual void OnEditClicked(int e)
        {
            EventHandler<int> handler = EditButtonClicked;
            handler?.Invoke(this, e);
        }
        protected virtual void OnRemoveClicked(int e)
        {
            EventHandler<int> handler = RemoveButtonClicked;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Leaves FeedInfo at its defaults, with id 0 and a null Uri, and leaves the boxes as the
        /// markup sets them.
        /// </summary>
        public CameraFeedView()
        {
            InitializeComponent();
            Feed = new FeedInfo();
            Loaded += CameraFeedView_Loaded;
        }

        private void CameraFeedView_Loaded(object sender, RoutedEventArgs e)
        {
            // The door panel starts hidden and only opens through Edit. Loaded comes again each
            // time the view is shown, so the buttons are wired once.
            spExtraInfo.Visibility = Visibility.Collapsed;
            sep.Visibility = Visibility.Collapsed;
            // Removing a handler that was never added does nothing, so the first Loaded passes
            // through here the same way as later ones.
            btnEditFeed.Click -= BtnEditFeed_Click;
            btnRemoveFeed.Click -= BtnRemoveFeed_Click;
            btnEditFeed.Click += BtnEditFeed_Click;
            btnRemoveFeed.Click += BtnRemoveFeed_Click;
        }

        /// <summary>
        /// Nullable door arguments stand for "not given". For example, new CameraFeedView(3, uri,
        /// "Gate") stores isDoor false with port and door number -1, and leaves the port and door
        /// boxes empty.
        /// </summary>
        public CameraFeedView(int id, Uri uri, string description, bool? isDoor = null, string doorIpAddress = "", int? doorPort = null, int? doorNumber = null)
        {
            InitializeComponent();
            // If any step throws, for example uri.AbsoluteUri on a null uri, the rest of the setup
            // is skipped without an error, and Loaded is still wired below.
            try
            {
                Feed = new FeedInfo();
                Feed.FeedID = id;
                Feed.Uri = uri;
                Feed.Description = description;
                Feed.isDoor = isDoor == null ? false : (bool)isDoor;
                Feed.DoorIpAddress = doorIpAddress;
                Feed.DoorPort = doorPort == null ? -1 : (int)doorPort;
                Feed.DoorNumber = doorNumber == null ? -1 : (int)doorNumber;

                tbCameraName.Text = description;
                tbFeedUrl.Text = uri.AbsoluteUri;

                // The toggle gets the raw nullable value, so a null isDoor sets it to neither
                // checked nor unchecked even though Feed.isDoor is false.
                tgSelected.IsChecked = isDoor;
                tbIpAddress.Text = doorIpAddress;
                tbPort.Text = Feed.DoorPort != -1 ? Feed.DoorPort.ToString() : "";
                cbDoor.Text = Feed.DoorNumber != -1 ? Feed.DoorNumber.ToString() : "";

                // The handlers are called directly so that the door fields and the glyph match
                // Feed.isDoor. Both ignore their arguments, so null is passed.
                if (Feed.isDoor)
                {
                    tgSelected_Checked(null, null);
                }
                else
                {
                    tgSelected_Unchecked(null, null);
                }
            }
            catch
            {

            }
            Loaded += CameraFeedView_Loaded;
        }

        /// <summary>
        /// Edit and Remove stay disabled until Save succeeds or Cancel runs, so the row cannot be
        /// removed or reopened in the middle of an edit.
        /// </summary>
        private void BtnEditFeed_Click(object sender, RoutedEventArgs e)
        {
            spExtraInfo.Visibility = Visibility.Visible;
            sep.Visibility = Visibility.Visible;
            btnEditFeed.IsEnabled = false;
            btnRemoveFeed.IsEnabled = false;
            tbCameraName.Background = tbFeedUrl.Background = new SolidColorBrush(Colors.White);
            tbCameraName.IsReadOnly = tbFeedUrl.IsReadOnly = false;
        }

        /// <summary>
        /// The view only reports its id; the owner's handler does the actual removal.
        /// </summary>
        private void BtnRemoveFeed_Click(object sender, RoutedEventArgs e)
        {
            OnRemoveClicked(Feed.FeedID);
        }

        /// <summary>
        /// The toggle writes Feed.isDoor directly, so Save decides which door checks to run from
        /// this flag and not from IsChecked.
        /// </summary>
        private void tgSelected_Checked(object sender, RoutedEventArgs e)
        {
            Feed.isDoor = true;
            tgSelected.Content = "✔";
            tbIpAddress.IsEnabled = true;
            tbPort.IsEnabled = true;
            cbDoor.IsEnabled = true;
        }

        private void tgSelected_Unchecked(object sender, RoutedEventArgs e)
        {
            Feed.isDoor = false;
            tgSelected.Content = "";
            tbIpAddress.IsEnabled = false;
            tbPort.IsEnabled = false;
            cbDoor.IsEnabled = false;
        }

        /// <summary>
        /// The list is built in full before All reads it, so every check runs and each failing one
        /// shows its own message. While the door toggle is off, the three door checks are simply
        /// true.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var assessment = new List<bool>
            {
                Helpers.ValidateText("RTSP URL", tbFeedUrl.Text),
                Helpers.ValidateText("Description", tbCameraName.Text),
                Feed.isDoor ? Helpers.ValidateIPv4("IP Address", tbIpAddress.Text): true,
                Feed.isDoor ? Helpers.IsNumber("Network Port", tbPort.Text): true,
                Feed.isDoor ? Helpers.IsNumber("Access Control Door Number", cbDoor.Text): true,
            };

            if (!assessment.All(x => x == true)) return;

            if (!Uri.TryCreate(tbFeedUrl.Text, UriKind.Absolute, out Uri uri))
            {
                new SoltedexMessageBoxV2("Text Formatting Error", "RTSP URL is not a valid address!", MessageBoxOption.OK, 0.8).ShowDialog();
                return;
            }
            Feed.Uri = uri;
            Feed.Description = tbCameraName.Text;
            // A non-door feed stores an empty IP and -1 for port and door number, the same "none"
            // values the constructor uses. Convert.ToInt32 gets only text that IsNumber already
            // accepted through int.TryParse.
            Feed.DoorIpAddress = Feed.isDoor ? tbIpAddress.Text : "";
            Feed.DoorPort = Feed.isDoor ? Convert.ToInt32(tbPort.Text) : -1;
            Feed.DoorNumber = Feed.isDoor ? Convert.ToInt32(cbDoor.Text) : -1;
            tbCameraName.Background = tbFeedUrl.Background = null;
            tbCameraName.IsReadOnly = tbFeedUrl.IsReadOnly = true;
            spExtraInfo.Visibility = Visibility.Collapsed;
            sep.Visibility = Visibility.Collapsed;
            btnEditFeed.IsEnabled = true;
            btnRemoveFeed.IsEnabled = true;
            // The owner is told only after Feed holds the new values.
            OnEditClicked(Feed.FeedID);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The boxes go back to the stored feed, which Cancel leaves as it was.
            tbCameraName.Text = Feed.Description;
            // Uri can be null on a view built by the parameterless constructor, and then the box
            // is cleared.
            tbFeedUrl.Text = Feed.Uri?.AbsoluteUri;
            tbIpAddress.Text = Feed.DoorIpAddress;
            tbPort.Text = Feed.DoorPort != -1 ? Feed.DoorPort.ToString() : "";
            cbDoor.Text = Feed.DoorNumber != -1 ? Feed.DoorNumber.ToString() : "";
            tbCameraName.Background = tbFeedUrl.Background = null;
            tbCameraName.IsReadOnly = tbFeedUrl.IsReadOnly = true;
            spExtraInfo.Visibility = Visibility.Collapsed;
            sep.Visibility = Visibility.Collapsed;
            btnEditFeed.IsEnabled = true;
            btnRemoveFeed.IsEnabled = true;
            OnEditClicked(-999);
        }
    }
}
