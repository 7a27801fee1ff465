// Stand-in for the LiveCharts chart library (its WPF package is not served here): only the
// values, series and series collection that VelraVia's charts use. It holds and reports data;
// drawing is left to the control that shows it.
using System.Collections;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    /// <summary>
    /// The values of one series.
    /// </summary>
    public interface IChartValues : IList
    {
    }

    /// <summary>
    /// A series' values; changes are reported as the collection changes.
    /// </summary>
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
    }

    /// <summary>
    /// One series of a chart: its title and values.
    /// </summary>
    public class Series
    {
        public string Title { get; set; }

        public IChartValues Values { get; set; }
    }

    /// <summary>
    /// The series a chart shows.
    /// </summary>
    public class SeriesCollection : ObservableCollection<Series>
    {
    }
}
