/*
 * A 30-by-30 toggle button with centred content and white Calibri text, disabled on creation and
 * styled from ToggleButtonStyleSoltedexBlank when that resource is found. It subscribes its own
 * virtual DataContextChanged handler, which is empty here, so a subclass can react to a new data
 * context by overriding it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace VelraVia
{
    public class SoltedexToggleButton : ToggleButton
    {
        /// <summary>
        /// Only stored; nothing in this class reads it.
        /// </summary>
        private char[] _symbols;
        public char[] Symbols
        {
            get { return _symbols; }
            set
            {
                _symbols = value;
            }
        }
        
        public SoltedexToggleButton()
        {
            this.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.VerticalContentAlignment = VerticalAlignment.Center;
            this.Width = this.Height = 30;
            this.Style = (Style)this.TryFindResource("ToggleButtonStyleSoltedexBlank");
            this.Foreground = new SolidColorBrush(Colors.White);
            this.FontFamily = new FontFamily("Calibri");
            this.IsEnabled = false;
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(SoltedexToggleButton_DataContextChanged);
            
        }
        public virtual void SoltedexToggleButton_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
