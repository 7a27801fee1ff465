/*
 * A loading indicator made of rectangles on a canvas that share one brush, animated by a
 * storyboard resource looked up once during construction. Start and Stop only begin and stop that
 * storyboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace VelraVia
{
    /// <summary>
    /// Logica di interazione per SoltedexLoadingControl.xaml
    /// </summary>
    
    public partial class SoltedexLoadingControl : UserControl
    {
      
        Storyboard loading;
       
        SolidColorBrush fill;
        public SolidColorBrush Fill
        {
            get => fill;
            set
            {
                fill = value;
                // The brush reaches only the rectangles present at the time of the set; children
                // that are not rectangles are skipped.
                foreach (var rectangle in canvas.Children)
                {
                    if (rectangle is Rectangle shape)
                    {
                        shape.Fill = value;

                    }

                  
                }
            }
        }
        public SoltedexLoadingControl()
        {
            InitializeComponent();
            loading = (Storyboard)this.FindResource("StartloadingAnimation");
        }
        public void Start()
        {
            loading.Begin();
        }
        public void Stop()
        {
            loading.Stop();
        }
       
        
    }
    
}
