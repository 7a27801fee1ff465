/*
 * A tab item that uses the SoltedexTabItemStyle resource when it is found, with white, size-14
 * text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VelraVia
{
    public class SoltedexTabItem : TabItem
    {
        public SoltedexTabItem()
        {
            this.Style = (Style)this.TryFindResource("SoltedexTabItemStyle");
            this.Foreground = new SolidColorBrush(Colors.White);
            this.FontSize = 14;
        }
    }
}
