// RoomControl.cs is compiled into the tests (see the project file): its signature holds WPF's
// Button, which this runtime cannot load, so this shim stands in for it here.
namespace System.Windows.Controls
{
    public class Button
    {
        public bool IsEnabled { get; set; }
    }
}
