/*
 * Shows one resident as a directory row: plot and name labels, a coloured status indicator, a
 * do-not-disturb icon, and optional call, message, elevator, open-door, set and selection
 * controls. The four-argument constructor fills the labels, gives the call, message, elevator and
 * open-door buttons one shared tag, hides the icon and starts the status at NoConnection. The Show
 * and Hide methods switch parts of the row and reset the width of stack2 from a base of 1350, so
 * the width always matches whichever of these methods ran last.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace VelraVia
{
    /// <summary>
    /// Logica di interazione per DirectoryResidentView.xaml
    /// </summary>
    public partial class DirectoryResidentView : UserControl
    {
        /// <summary>
        /// Each value maps to one indicator colour in the MonitorStatus setter; None is -1, so the
        /// enum's zero default is NoConnection.
        /// </summary>
        public enum MonitorStatusType
        {
            None = -1,
            NoConnection = 0,
            ServiceCommand = 1,
            Connected = 2,
            Ringing = 3,
            InCall = 4,
            MonitoringDoor = 5
        };
        #region Variabili
        //Variabili width rettangolo
        private int _width=1350;
        
        /// <summary>
        /// Kept for callers only: the class never reads it, and the MonitorStatus setter does not
        /// update it.
        /// </summary>
        private MonitorStatusType _previousMonitorStatus;
        public MonitorStatusType PreviousMonitorStatus
        {
            get { return _previousMonitorStatus; }
            set { _previousMonitorStatus = value ;}
        }
        /// <summary>
        /// Defaults to NoConnection; the parameterless constructor never assigns the property, so
        /// the indicator's fill is left as the XAML declares it.
        /// </summary>
        private MonitorStatusType _monitorStatus;
        public MonitorStatusType MonitorStatus
        {
            get { return _monitorStatus; }
            set
            {
                // Each case stores the value and gives the monitorStatus shape a new solid brush,
                // for example Ringing gives BlueViolet; a value outside the enum, such as a cast
                // 7, matches no case and leaves both the field and the colour unchanged.
                switch (value)
                {
                    case MonitorStatusType.None:
                        _monitorStatus = value;
                        monitorStatus.Fill = new SolidColorBrush(Colors.Transparent);
                        break;
                    case MonitorStatusType.NoConnection:
                        _monitorStatus = value;
                        monitorStatus.Fill = new SolidColorBrush(Colors.Red);
                        break;
                    case MonitorStatusType.ServiceCommand:
                        _monitorStatus = value;
                        monitorStatus.Fill = new SolidColorBrush(Colors.Orange);
                        break;
                    case MonitorStatusType.Connected:
                        _monitorStatus = value;
                        monitorStatus.Fill = new SolidColorBrush(Colors.LimeGreen);
                        break;
                    case MonitorStatusType.Ringing:
                        _monitorStatus = value;
                        monitorStatus.Fill = new SolidColorBrush(Colors.BlueViolet);
                        break;
                    case MonitorStatusType.InCall:
                        _monitorStatus = value;
                        monitorStatus.Fill = new SolidColorBrush(Colors.DeepSkyBlue);
                        break;
                    case MonitorStatusType.MonitoringDoor:
                        _monitorStatus = value;
                        monitorStatus.Fill = new SolidColorBrush(Colors.Goldenrod);
                        break;
                }
            }
        }

        private bool _DoNotDisturb;
        public bool DoNotDisturb
        {
          get { return _DoNotDisturb; }
            set {
                _DoNotDisturb = value;
                // Hidden rather than Collapsed keeps the icon's layout space, so the row does not
                // shift when do-not-disturb changes.
                imgDnd.Visibility = _DoNotDisturb?Visibility.Visible: Visibility.Hidden;
            }
        }
        /// <summary>
        /// These wrappers expose the named XAML buttons; a set changes which object this class's
        /// later calls act on, but does not put the new button into the layout.
        /// </summary>
        public Button ButtonElevator
        {
            get { return btnCallElevator; }
            set { btnCallElevator = value; }
        }
        public Button ButtonCall
        {
            get { return btnCallResident; }
            set { btnCallResident = value; }
        }
        public Button ButtonOpenDoor
        {
            get { return btnOpenDoor; }
            set { btnOpenDoor = value; }
        }
        public Button ButtonMessage
        {
            get { return btnMessageResident; }
            set { btnMessageResident = value; }
        }
        public Button ButtonSet
        {
            get { return btnSet; }
            set { btnSet = value; }
        }
        /// <summary>
        /// Copied onto btnSet.Tag only when ShowSingleSelection runs, so it must be set before that
        /// call.
        /// </summary>
        public object storedData { get;  set; }

        #endregion

        #region Proprieta
        public bool isSelected
        {
            // IsChecked.Value throws InvalidOperationException if the toggle is ever in its null,
            // indeterminate state.
            get { return tgSelected.IsChecked.Value; }
            set { tgSelected.IsChecked = value; }
        }

        #endregion

        #region Main
        public DirectoryResidentView()
        {
            InitializeComponent();
        }
        public DirectoryResidentView(string plot, string firstname, string surname, object tag)
        {
            InitializeComponent();
            this.lblPlot.Content = plot;
            // The chained assignment gives all four action buttons the same tag object; btnSet
            // gets its tag separately, from storedData, in ShowSingleSelection.
            this.btnCallResident.Tag = this.btnMessageResident.Tag = this.btnCallElevator.Tag = this.btnOpenDoor.Tag = tag;
            this.lblFirstname.Text = firstname;
            this.lblSurname.Text = surname;
            imgDnd.Visibility = Visibility.Hidden;
            // Assigning through the property rather than the field also paints the indicator red.
            MonitorStatus = MonitorStatusType.NoConnection;
            
        }
        #endregion
        public void ShowSingleSelection()
        {
            btnSet.Visibility = Visibility.Visible;
            // 1350 - 200 = 1150, narrowing stack2 while the set button is visible;
            // HideSingleSelection restores 1350.
            this.stack2.Width = _width - 200;
            this.btnSet.Tag = this.storedData;

        }
        public void HideSingleSelection()
        {
            btnSet.Visibility = Visibility.Collapsed;
            this.stack2.Width = _width;
        }
        //Mostra o nasconde tutti i separatori
        public void ShowCallButton()
        {
            // Each separator and its button grid are switched together, so a divider is never left
            // showing without its button.
            sepCall.Visibility = gridCall.Visibility = Visibility.Visible;
            this.stack2.Width = _width;
            

        }
        public void HideCallButton()
        {
            sepCall.Visibility = gridCall.Visibility = Visibility.Collapsed;
            this.stack2.Width = _width;
        }
        
        public void ShowMessageButton()
        {
            sepMessage.Visibility = gridMessage.Visibility = Visibility.Visible;
            this.stack2.Width = _width;

        }
        public void HideMessageButton()
        {
            sepMessage.Visibility = gridMessage.Visibility = Visibility.Collapsed;
            this.stack2.Width = _width;
        }
        
        public void ShowElevatorButton()
        {
            sepElevator.Visibility = gridElevator.Visibility = Visibility.Visible;
            this.stack2.Width = _width;

        }

        public void HideElevatorButton()
        {
            sepElevator.Visibility = gridElevator.Visibility = Visibility.Collapsed;
            this.stack2.Width = _width;
        }
       
        public void ShowOpenDoorButton()
        {
            sepOpenDoor.Visibility = gridOpenDoor.Visibility = Visibility.Visible;
            this.stack2.Width = _width;

        }
        public void HideOpenDoorButton()
        {
            sepOpenDoor.Visibility = gridOpenDoor.Visibility = Visibility.Collapsed;
            this.stack2.Width = _width;
        }
        //Abilita o disabilita tutti i bottoni
        public void EnableCallQuickButtons()
        {
            // These two methods enable exactly one of call and message; EnableQuickButtons and
            // DisableQuickButtons set both alike, and none of the four touches the elevator or
            // open-door buttons.
            this.btnCallResident.IsEnabled = true;
            this.btnMessageResident.IsEnabled = false;
        }
        public void EnableMessageQuickButtons()
        {
            this.btnCallResident.IsEnabled = false;
            this.btnMessageResident.IsEnabled = true;
        }
        public void EnableQuickButtons()
        {
            this.btnCallResident.IsEnabled = this.btnMessageResident.IsEnabled = true;
        }
        public void DisableQuickButtons()
        {
            this.btnCallResident.IsEnabled = this.btnMessageResident.IsEnabled = false;
        }
        public void ShowCheckbox()
        {
            // The selection is cleared on both show and hide, so a row never reappears already
            // selected; 1350 - 95 = 1255 makes room for the checkbox.
            tgSelected.IsChecked = false;
            tgSelected.Visibility = Visibility.Visible;
            this.stack2.Width = _width-95;
        }
        public void HideCheckbox()
        {
            tgSelected.IsChecked = false;
            tgSelected.Visibility = Visibility.Collapsed;
            this.stack2.Width = _width ;
        }

        private void tgSelected_Checked(object sender, RoutedEventArgs e)
        {
            // The tick is the toggle's own content, set here and cleared again by the Unchecked
            // handler.
            tgSelected.Content = "✔";
        }

        private void tgSelected_Unchecked(object sender, RoutedEventArgs e)
        {
            tgSelected.Content = "";
        }
    }
}
