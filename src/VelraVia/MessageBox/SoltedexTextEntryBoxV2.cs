using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelraVia.MessageBox
{
    /// <summary>
    /// A labelled text entry for <see cref="SoltedexMessageBoxV2.PanelBox"/>. Typed or pasted text
    /// that matches refusedCharacters is refused; the entry is valid when its text matches validPattern.
    /// </summary>
    public class SoltedexTextEntryBoxV2 : StackPanel
    {
        private readonly Regex _refusedCharacters;
        private readonly string _validPattern;

        public TextBox TextBox { get; }

        public object Value { get; set; }

        /// <summary>
        /// A null or empty pattern makes any text valid. Otherwise the pattern matches anywhere in
        /// the text unless it is anchored.
        /// </summary>
        public bool IsValid => string.IsNullOrEmpty(_validPattern) || Regex.IsMatch(TextBox.Text, _validPattern);

        public SoltedexTextEntryBoxV2(string label, string text, object value, Regex refusedCharacters, string validPattern)
        {
            Value = value;
            _refusedCharacters = refusedCharacters;
            _validPattern = validPattern;
            Orientation = Orientation.Horizontal;
            Children.Add(new Label { Content = label, Foreground = System.Windows.Media.Brushes.White });
            TextBox = new TextBox { Text = text, MinWidth = 160, VerticalContentAlignment = VerticalAlignment.Center };
            // Each typed chunk is checked on its own, not the resulting text. A null regex refuses
            // nothing.
            TextBox.PreviewTextInput += (s, e) => e.Handled = IsRefused(e.Text);
            DataObject.AddPastingHandler(TextBox, (s, e) =>
            {
                // A paste with no string data is cancelled. A string paste is cancelled as a whole
                // if any part of it matches.
                if (!e.DataObject.GetDataPresent(typeof(string)) || IsRefused((string)e.DataObject.GetData(typeof(string)))) e.CancelCommand();
            });
            Children.Add(TextBox);
        }

        private bool IsRefused(string text) => _refusedCharacters != null && _refusedCharacters.IsMatch(text);
    }
}
