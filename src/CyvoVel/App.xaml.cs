using System.Windows;

namespace CyvoVel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// No setup here; StartupUri in App.xaml opens MainWindow on start.
        /// </summary>
        public App()
        {
        }
    }
}
