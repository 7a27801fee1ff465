/*
 * A user control that raises Click after a left press and release on it, using the same pressed
 * flag as the panel click areas. Its handlers also fade btn, dimming it when the pointer leaves
 * and restoring full opacity when it enters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyvoVel.Auto_Provisioning.Configuration_Profiles
{
    /// <summary>
    /// Interaction logic for CustomAddButton.xaml
    /// </summary>
    public partial class CustomAddButton : UserControl
    {
        public event EventHandler<RoutedEventArgs> Click;
        protected virtual void OnClick(RoutedEventArgs e)
        {
            Click?.Invoke(this, e);
        }

        bool _isButtonPressed = false;

        public CustomAddButton()
        {
            this.InitializeComponent();
        }

        private void Btn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isButtonPressed = true;
        }

        private void Btn_MouseLeave(object sender, MouseEventArgs e)
        {
            _isButtonPressed = false;
            // Leaving both dims btn and cancels any press in progress.
            btn.Opacity = 0.33;
        }

        private void Btn_MouseEnter(object sender, MouseEventArgs e)
        {
            btn.Opacity = 1;
        }

        private void Btn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a left press that happened inside, with no leave since, reaches OnClick.
            if (_isButtonPressed)
            {
                OnClick(e);
            }
            _isButtonPressed = false;
        }
    }
}
