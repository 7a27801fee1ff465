using System.Windows;
using System.Windows.Controls;

namespace CyvoVel.Auto_Provisioning
{
    /// <summary>
    /// A DataGrid that tells when a sort has been applied.
    /// </summary>
    public class CustomDataGrid : DataGrid
    {
        /// <summary>
        /// Raised after the grid has sorted its rows.
        /// </summary>
        public event RoutedEventHandler Sorted;

        protected override void OnSorting(DataGridSortingEventArgs eventArgs)
        {
            base.OnSorting(eventArgs);
            Sorted?.Invoke(this, new RoutedEventArgs());
        }
    }
}
