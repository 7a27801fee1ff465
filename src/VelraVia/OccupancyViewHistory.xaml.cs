/*
 * Shows one occupant's plot and names in a history panel and exposes its 7-day and 30-day buttons
 * through properties; it holds no other logic.
 */
using LiveCharts;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Timers;

namespace VelraVia
{
    /// <summary>
    /// Interaction logic for OccupancyViewHistory.xaml
    /// </summary>
    public partial class OccupancyViewHistory : UserControl
    {
        #region Constructors
        public OccupancyViewHistory()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The labels and the properties get the same three values.
        /// </summary>
        public OccupancyViewHistory(string plot, string firstname, string surname)
        {
            InitializeComponent();

            lblPlot.Content = RoomNumber = plot;
            lblFirstname.Content = FirstName = firstname;
            lblSurname.Content = Surname = surname;

        }
        #endregion
        #region Properties        
        /// <summary>
        /// The buttons are exposed so that code holding the panel can reach them, for example to
        /// attach Click handlers.
        /// </summary>
        public Button btn7Day { get => btn7DayHistory; set => btn7DayHistory = value; }

        public Button btn30Day { get => btn30DayHistory; set => btn30DayHistory = value; }

        public string RoomNumber { get; set; }

        public string FirstName { get; set; }

        public string Surname { get; set; }
        #endregion
        #region Fields
        private int _width = 1350;
        #endregion
    }
}
