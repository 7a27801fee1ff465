using LiveCharts;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace VelraVia
{
    /// <summary>
    /// One day of an occupant's presence: the day in 15-minute slots, each drawn filled when the
    /// occupant was present in it (Value 1) and empty otherwise.
    /// </summary>
    public class DailyOccupancyChart : UserControl
    {
        /// <summary>
        /// One slot: the time it ends at and whether the occupant was present (1) or not (0).
        /// </summary>
        public class DateModel
        {
            public DateTime DateTime { get; set; }

            public double Value { get; set; }
        }

        public const int SlotMinutes = 15;

        private readonly UniformGrid _slots = new UniformGrid { Rows = 1 };

        /// <summary>
        /// The chart's series; the first holds the day's slots as <see cref="DateModel"/> values.
        /// </summary>
        public SeriesCollection SeriesCollection { get; } = new SeriesCollection();

        public DailyOccupancyChart()
        {
            Height = 40;
            Content = new DockPanel { Children = { Axis(), _slots } };
        }

        private static UIElement Axis()
        {
            UniformGrid hours = new UniformGrid { Rows = 1 };
            for (int hour = 0; hour < 24; hour += 3) hours.Children.Add(new TextBlock { Text = $"{hour:00}:00", FontSize = 9, Foreground = Brushes.Gray });
            DockPanel.SetDock(hours, Dock.Bottom);
            return hours;
        }

        /// <summary>
        /// Lays out today's slots, all empty when reset is set or the held slots are of another
        /// day, else keeping them, and draws the chart.
        /// </summary>
        public Task DisplayChartData(bool reset)
        {
            ChartValues<DateModel> values = SeriesCollection.FirstOrDefault()?.Values as ChartValues<DateModel>;
            if (reset || values == null || values.Count == 0 || values[0].DateTime.Date != DateTime.Today)
            {
                values = new ChartValues<DateModel>();
                for (DateTime end = DateTime.Today.AddMinutes(SlotMinutes); end <= DateTime.Today.AddDays(1); end = end.AddMinutes(SlotMinutes))
                    values.Add(new DateModel { DateTime = end, Value = 0 });
                SeriesCollection.Clear();
                SeriesCollection.Add(new Series { Title = "Occupied", Values = values });
            }
            UpdateChart();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Draws the first series' slots again after their values changed.
        /// </summary>
        public void UpdateChart()
        {
            _slots.Children.Clear();
            if (!(SeriesCollection.FirstOrDefault()?.Values is ChartValues<DateModel> values)) return;
            foreach (DateModel slot in values)
            {
                _slots.Children.Add(new Rectangle
                {
                    Fill = slot.Value > 0 ? Brushes.LimeGreen : Brushes.DimGray,
                    Margin = new Thickness(0.5),
                    ToolTip = $"{slot.DateTime.AddMinutes(-SlotMinutes):HH:mm} - {slot.DateTime:HH:mm}"
                });
            }
        }
    }
}
