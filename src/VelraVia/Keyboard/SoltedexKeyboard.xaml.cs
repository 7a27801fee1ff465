/*
 * An on-screen keyboard control that edits a working copy of a TextBox's or PasswordBox's content
 * and writes it back when Done is clicked. A Display method aims the keyboard at one target, loads
 * its value into the editing box tbVisualText and starts a 100 ms repeat timer. Key buttons pass
 * their Tag to KeyInput, which edits tbVisualText at the caret and copies the result into
 * pwbVisualText. Pressing a key records it in pressedButton, and the timer repeats that key while
 * the mouse button stays down. Hide and Done collapse the control, stop the timer and close the
 * host window if one was given.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace VelraVia.Keyboard
{
    /// <summary>
    /// Interaction logic for SoltedexKeyboard.xaml
    /// </summary>
    public partial class SoltedexKeyboard : UserControl
    {
        //delay to repeat key action
        private readonly DispatcherTimer keyRepeatTimer;
        //action button
        private Button pressedButton;
        /// <summary>
        /// A one-shot shift: KeyInput clears it after uppercasing a single character.
        /// </summary>
        public bool isShift { get; set; }
        /// <summary>
        /// Counts timer ticks while a key is held; repeating begins only once it exceeds 1.
        /// </summary>
        private int delay = 0;
        /// <summary>
        /// Starts as a private placeholder so Done can write to both targets without null checks.
        /// </summary>
        private TextBox targetTextBox = new TextBox { };
        private PasswordBox targetPasswordBox = new PasswordBox { };
        /// <summary>
        /// Stays null with the parameterless constructor, so HideKeyboard then only collapses the
        /// control.
        /// </summary>
        private Window _window;

        public SoltedexKeyboard()
        {
            InitializeComponent();
            keyRepeatTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 100) };
            keyRepeatTimer.Tick += KeyRepeatTimer_Tick;
            // Closing the host window unloads the keyboard; the next Display starts the timer again.
            Unloaded += (s, e) => keyRepeatTimer.Stop();
        }

        /// <summary>
        /// Takes the host window so that Hide and Done close it.
        /// </summary>
        public SoltedexKeyboard(Window window)
        {
            _window = window;
            InitializeComponent();
            keyRepeatTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 100) };
            keyRepeatTimer.Tick += KeyRepeatTimer_Tick;
            // Closing the host window unloads the keyboard; the next Display starts the timer again.
            Unloaded += (s, e) => keyRepeatTimer.Stop();
        }

        /// <summary>
        /// Shows the plain-text editor and loads the target's text with the caret at the end.
        /// </summary>
        public void DisplayKeyboard(TextBox tb)
        {
            this.Visibility = Visibility.Visible;
            pwbVisualText.Visibility = Visibility.Collapsed;
            tbVisualText.Visibility = Visibility.Visible;
            // Done writes to both targets, so the password target goes back to the placeholder.
            targetPasswordBox = new PasswordBox { };
            targetTextBox = tb;
            tbVisualText.Text = targetTextBox.Text;
            tbVisualText.ScrollToEnd();
            tbVisualText.SelectionStart = tbVisualText.Text.Length;
            keyRepeatTimer.Start();
            tbVisualText.Focus();
        }

        /// <summary>
        /// Shows the masked editor while tbVisualText, which stays collapsed, holds the text that
        /// the keys edit.
        /// </summary>
        public void DisplayPasswordKeyboard(PasswordBox passwordBox)
        {
            this.Visibility = Visibility.Visible;
            tbVisualText.Visibility = Visibility.Collapsed;
            pwbVisualText.Visibility = Visibility.Visible;
            // Done writes to both targets, so the text target goes back to the placeholder.
            targetTextBox = new TextBox { };
            targetPasswordBox = passwordBox;
            pwbVisualText.Password = passwordBox.Password;
            // Keys edit the hidden text box and copy it into the password box, so it starts from
            // the existing password with the caret at its end.
            tbVisualText.Text = passwordBox.Password;
            tbVisualText.SelectionStart = tbVisualText.Text.Length;
            keyRepeatTimer.Start();
            pwbVisualText.Focus();
        }

        public void HideKeyboard()
        {
            this.Visibility = Visibility.Collapsed;
            keyRepeatTimer.Stop();
            if (_window != null)
            {                
                _window.Close();
            }            
        }

        private void btnHide_Click(object sender, RoutedEventArgs e)
        {
            HideKeyboard();
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            // Both targets are written back; the one not passed to the last Display method is a
            // private placeholder, so writing to it has no visible effect.
            targetTextBox.Text = tbVisualText.Text;
            targetPasswordBox.Password = pwbVisualText.Password;
            HideKeyboard();
        }

        private void tgShift_Checked(object sender, RoutedEventArgs e)
        {
            // Keeps both shift toggles and isShift in step, whichever toggle raised the event.
            tgShift1.IsChecked = tgShift.IsChecked = isShift = true;
        }

        private void tgShift_Unchecked(object sender, RoutedEventArgs e)
        {
            tgShift1.IsChecked = tgShift.IsChecked = isShift = false;
        }

        private void tgShift_Click(object sender, RoutedEventArgs e)
        {
        }

        private void KeyInput(string input, bool focusAfter)
        {
            // Taken before any selected text is removed; the removal starts at SelectionStart, so
            // this is still the insertion point. For example, in "abcdef" with "cde" selected, the
            // text becomes "abf" and the key is inserted at 2.
            int cursorPosition = tbVisualText.SelectionStart;

            // The tags "space" and "del" are special; any other tag is inserted as literal text.
            switch (input)
            {
                case "space":
                    {
                        if (tbVisualText.SelectionLength > 0)
                        {
                            tbVisualText.Text = tbVisualText.Text.Remove(tbVisualText.SelectionStart, tbVisualText.SelectionLength);
                            tbVisualText.SelectionStart = cursorPosition;
                        }
                        tbVisualText.Text = tbVisualText.Text.Insert(cursorPosition, " ");
                        tbVisualText.SelectionStart = cursorPosition + 1;
                        if (focusAfter)
                        {
                            tbVisualText.Focus();
                        }
                        break;
                    }
                case "del":
                    {
                        // With empty text, del does nothing.
                        if (tbVisualText.Text.Length > 0)
                        {
                            if (tbVisualText.SelectionLength > 0)
                            {
                                tbVisualText.Text = tbVisualText.Text.Remove(tbVisualText.SelectionStart, tbVisualText.SelectionLength);
                                tbVisualText.SelectionStart = cursorPosition;
                                if (focusAfter)
                                {
                                    tbVisualText.Focus();
                                }
                            }
                            else
                            {
                                // Without a selection, del works as backspace. For example, "abc"
                                // with the caret at 2 becomes "ac" with the caret at 1; at
                                // position 0 nothing changes.
                                if (cursorPosition > 0)
                                {
                                    tbVisualText.Text = tbVisualText.Text.Remove(tbVisualText.SelectionStart - 1, 1);
                                    tbVisualText.SelectionStart = cursorPosition - 1;
                                    if (focusAfter)
                                    {
                                        tbVisualText.Focus();
                                    }
                                }
                            }                            
                        }
                        break;
                    }

                default:
                    {                    
                        if (tbVisualText.SelectionLength > 0)
                        {
                            tbVisualText.Text = tbVisualText.Text.Remove(tbVisualText.SelectionStart, tbVisualText.SelectionLength);
                            tbVisualText.SelectionStart = cursorPosition;
                        }
                        if (isShift)
                        {
                            // Only the next typed key is uppercased, after which both toggles are
                            // released.
                            input = input.ToUpper();
                            tgShift1.IsChecked = tgShift.IsChecked = isShift = false;
                        }
                        tbVisualText.Text = tbVisualText.Text.Insert(cursorPosition, input);
                        // Moves the caret one place past the insertion point.
                        tbVisualText.SelectionStart = cursorPosition + 1;
                        if (focusAfter)
                        {
                            tbVisualText.Focus();
                        }
                        break;
                    }
            }
            // Copies the text into the password box after every key, so the password that Done
            // writes back matches the edited text.
            pwbVisualText.Password = tbVisualText.Text;
        }

        private void ButtonPressToText_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag supplies the key text, such as a letter, "space" or "del".
            KeyInput((sender as Button).Tag.ToString(), true);
        }

        private void SetPressedButton(Button sender)
        {
            //Set button to variable
            pressedButton = sender;
        }

        //Repeat action for key
        private void KeyRepeatTimer_Tick(object sender, EventArgs e)
        {
            //if button is pressed
            if (pressedButton != null)
            {
                // Releasing the button resets delay, so each new press waits again before
                // repeating. With 100 ms ticks, a held key first repeats on the third tick,
                // roughly 200 to 300 ms after it is pressed, and then repeats on every tick.
                if (pressedButton.IsPressed)
                {
                    if (delay > 1)
                    {
                        //Call keyInput method
                        KeyInput(pressedButton.Tag.ToString(), false);
                    }
                    else
                    {
                        delay++;
                    }
                }
                else
                {
                    delay = 0;
                }
            }
        }

        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The preview event records the button before its Click is handled. pressedButton is
            // never cleared; the IsPressed check in the timer stops the repeat once the button is
            // released.
            SetPressedButton((Button)sender);
        }
    }
}
