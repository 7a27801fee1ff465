/*
 * Shows one occupant's plot and names, a coloured status banner and a daily occupancy chart.
 * Assigning OccupantStatus repaints the banner; Occupied also marks the chart's next time slot and
 * zeroes the seconds counter. A System.Timers.Timer ticks every second on a pool thread. While the
 * status is anything but NotOccupied, it counts seconds in _secondsInStatus and, once that reaches
 * 60, switches back to NotOccupied on the UI thread. Because the counter is touched by both
 * threads, every change to it goes through Interlocked.
 */
using LiveCharts;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Timers;

namespace VelraVia
{
    /// <summary>
    /// Interaction logic for OccupancyView.xaml
    /// </summary>
    public partial class OccupancyView : UserControl
    {
        #region Enums              
        public enum OccupantStatusType
        {
            None = -1,
            NotOccupied = 0,
            Occupied = 1,
            Fallen = 2,
            NotMoved = 3
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Shows no plot or names and does not load the chart, but still starts the timer, since
        /// SetupTimer enables it.
        /// </summary>
        public OccupancyView()
        {
            InitializeComponent();
            OccupantStatus = OccupantStatusType.NotOccupied;

            SetupTimer();
        }

        /// <summary>
        /// The labels and the properties receive the same values. Chart loading is begun without
        /// being awaited.
        /// </summary>
        public OccupancyView(string plot, string firstname, string surname)
        {
            InitializeComponent();

            lblPlot.Content = RoomNumber = plot;
            lblFirstname.Content = FirstName = firstname;
            lblSurname.Content = Surname = surname;

            OccupantStatus = OccupantStatusType.NotOccupied;
            SetupTimer();
            LoadChart();
            timer.Start();
        }
        #endregion

        /// <summary>
        /// Because this is async void, the constructor does not wait for the chart data; the call
        /// returns at the first await that has not yet completed.
        /// </summary>
        private async void LoadChart()
        {
            await OccupancyChart.DisplayChartData(true);
        }

        /// <summary>
        /// Called from the OccupantStatus setter on Occupied. It looks in the first series only and
        /// sets the earliest point whose time is now or later to 1. UpdateChart is called even when
        /// no point matched.
        /// </summary>
        public void SetChartOccupied()
        {
            // Nothing is marked while the chart holds no data or no slot from now on.
            DailyOccupancyChart.DateModel slot = (dailyChart.SeriesCollection.FirstOrDefault()?.Values as ChartValues<DailyOccupancyChart.DateModel>)?.FirstOrDefault(c => c.DateTime >= DateTime.Now);
            if (slot != null) slot.Value = 1;
            dailyChart.UpdateChart();
        }
        #region Timer
        /// <summary>
        /// Runs on a timer thread. The count starts at 0, so ticks one to sixty raise it to 60 and
        /// the sixty-first tick resets the status, about a minute after it was set. None, Fallen
        /// and NotMoved count as well, and a switch from Occupied to Fallen keeps the running
        /// total, because Fallen does not zero it.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (OccupantStatus != OccupantStatusType.NotOccupied)
            {
                if (_secondsInStatus >= 60)
                {
                    // Invoke blocks this thread until the UI thread has run the reset; the status
                    // setter touches UI elements, so it has to run there.
                    Dispatcher.Invoke(() =>
                    {
                        // Reset the occupant status to not occupied after 1 minute, and the count
                        // with it, so a later status gets its own minute.
                        OccupantStatus = OccupantStatusType.NotOccupied;
                        System.Threading.Interlocked.Exchange(ref _secondsInStatus, 0);
                    });
                }
                else
                {
                    // Atomic, so a reset made on the UI thread meanwhile is not lost.
                    System.Threading.Interlocked.Increment(ref _secondsInStatus);
                }
            }
        }

        /// <summary>
        /// Setting Enabled starts the one-second ticking at once, and AutoReset keeps it repeating.
        /// </summary>
        private void SetupTimer()
        {
            timer = new System.Timers.Timer();
            timer.AutoReset = true;
            timer.Enabled = true;
            timer.Interval = 1000;
            timer.Elapsed += Timer_Elapsed;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Each case stores the value itself, so a number outside the enum leaves both the stored
        /// status and the banner as they were.
        /// </summary>
        public OccupantStatusType OccupantStatus
        {
            set
            {
                switch (value)
                {
                    case OccupantStatusType.None:
                        _occupantStatus = value;
                        gridOccupantStatus.Fill = new SolidColorBrush(Colors.Transparent);
                        txtOccupantStatus.Foreground = new SolidColorBrush(Colors.Transparent);
                        txtOccupantStatus.Text = "";
                        break;
                    case OccupantStatusType.NotOccupied:
                        _occupantStatus = value;
                        gridOccupantStatus.Fill = new SolidColorBrush(Colors.Gray);
                        txtOccupantStatus.Foreground = new SolidColorBrush(Colors.White);
                        txtOccupantStatus.Text = "Not occupied";
                        break;
                    case OccupantStatusType.Occupied:
                        _occupantStatus = value;
                        gridOccupantStatus.Fill = new SolidColorBrush(Colors.LimeGreen);
                        txtOccupantStatus.Foreground = new SolidColorBrush(Colors.Black);
                        txtOccupantStatus.Text = "Occupied";
                        SetChartOccupied();
                        // Restarts the one-minute window each time Occupied is set, even if it
                        // already was Occupied.
                        System.Threading.Interlocked.Exchange(ref _secondsInStatus, 0);
                        break;
                    case OccupantStatusType.Fallen:
                        _occupantStatus = value;
                        gridOccupantStatus.Fill = new SolidColorBrush(Colors.Yellow);
                        txtOccupantStatus.Foreground = new SolidColorBrush(Colors.Black);
                        txtOccupantStatus.Text = "Occupant fallen!";
                        break;
                    case OccupantStatusType.NotMoved:
                        _occupantStatus = value;
                        gridOccupantStatus.Fill = new SolidColorBrush(Colors.OrangeRed);
                        txtOccupantStatus.Foreground = new SolidColorBrush(Colors.White);
                        txtOccupantStatus.Text = "Occupant has not moved in a while";
                        break;
                }
            }
            get => _occupantStatus;
        }

        /// <summary>
        /// These properties hand the expander and the chart out to containing code.
        /// </summary>
        public Expander ExpanderPanel { get => expanderPanel; set => expanderPanel = value; }

        public DailyOccupancyChart OccupancyChart { get => dailyChart; set => dailyChart = value; }

        public string RoomNumber { get; set; }

        public string FirstName { get; set; }

        public string Surname { get; set; }
        #endregion
        #region Fields
        private OccupantStatusType _occupantStatus;
        private int _width = 1350;

        private System.Timers.Timer timer;
        private int _secondsInStatus = 0;
        #endregion
    }

}
