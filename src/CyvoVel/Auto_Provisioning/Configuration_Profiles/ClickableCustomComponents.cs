/*
 * Two panel controls that act like buttons, raising Click when a mouse button is pressed and then
 * released over them. Each class keeps its own pressed flag: MouseDown sets it, and MouseLeave and
 * MouseUp clear it. MouseUp raises Click only while the flag is still set, so a press that began
 * outside or left the area fires nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyvoVel.Auto_Provisioning.Configuration_Profiles
{
    /// <summary>
    /// MouseDown and MouseUp bubble, so clicks on child elements count too, and any mouse button
    /// triggers it.
    /// </summary>
    public class GridClickArea : Grid
    {
        public event EventHandler<RoutedEventArgs> Click;
        protected virtual void OnClick(RoutedEventArgs e)
        {
            Click?.Invoke(this, e);
        }

        /// <summary>
        /// True from a press inside the grid until the next release or leave.
        /// </summary>
        bool _isButtonPressed = false;

        public GridClickArea()
        {
            this.MouseUp += GridClickArea_MouseUp;
            this.MouseDown += GridClickArea_MouseDown;
            this.MouseLeave += GridClickArea_MouseLeave;
            this.MouseEnter += GridClickArea_MouseEnter;
        }

        private void GridClickArea_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Example: press inside, drag out, come back, release. MouseLeave already cleared the
            // flag, so no Click is raised.
            if (_isButtonPressed)
            {
                OnClick(e);
            }
            // Resetting after every release means one press gives at most one Click.
            _isButtonPressed = false;
        }

        private void GridClickArea_MouseEnter(object sender, MouseEventArgs e)
        {
            
        }

        private void GridClickArea_MouseLeave(object sender, MouseEventArgs e)
        {
            _isButtonPressed = false;
        }

        private void GridClickArea_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _isButtonPressed = true;
        }
    }

    /// <summary>
    /// Same press-then-release logic as GridClickArea, on a StackPanel, with its own separate flag.
    /// </summary>
    public class StackPanelClickArea : StackPanel
    {
        public event EventHandler<RoutedEventArgs> Click;
        protected virtual void OnClick(RoutedEventArgs e)
        {
            Click?.Invoke(this, e);
        }

        bool _isButtonPressed = false;

        public StackPanelClickArea()
        {
            this.MouseUp += GridClickArea_MouseUp;
            this.MouseDown += GridClickArea_MouseDown;
            this.MouseLeave += GridClickArea_MouseLeave;
            this.MouseEnter += GridClickArea_MouseEnter;
        }

        private void GridClickArea_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_isButtonPressed)
            {
                OnClick(e);
            }
            _isButtonPressed = false;
        }

        private void GridClickArea_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void GridClickArea_MouseLeave(object sender, MouseEventArgs e)
        {
            _isButtonPressed = false;
        }

        private void GridClickArea_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _isButtonPressed = true;
        }
    }
}
