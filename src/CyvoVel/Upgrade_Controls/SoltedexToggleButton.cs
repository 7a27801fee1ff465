using System;
using System.Windows;
using System.Windows.Media;

namespace CyvoVel.Upgrade_Controls
{
    /// <summary>
    /// An upgrade stage: the state given as DataContext (see <see cref="Status"/>).
    /// </summary>
    public enum Status
    {
        InProgress = 0,
        NotStarted = 1,
        Failed = 2,
        Complete = 3
    }

    /// <summary>
    /// VelraVia's toggle button showing an upgrade stage from its DataContext; it is checked once
    /// the stage is complete, which is how the upgrade screen judges success.
    /// </summary>
    public class SoltedexToggleButton : VelraVia.SoltedexToggleButton
    {
        public override void SoltedexToggleButton_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Status state = e.NewValue == null ? Status.NotStarted : (Status)Convert.ToInt32(e.NewValue);
            IsChecked = state == Status.Complete;
            switch (state)
            {
                case Status.InProgress:
                    Content = "\u2026";
                    Background = Brushes.SteelBlue;
                    break;
                case Status.Failed:
                    Content = "\u2716";
                    Background = Brushes.Firebrick;
                    break;
                case Status.Complete:
                    Content = "\u2714";
                    Background = Brushes.SeaGreen;
                    break;
                default:
                    Content = string.Empty;
                    Background = Brushes.DimGray;
                    break;
            }
        }
    }
}
