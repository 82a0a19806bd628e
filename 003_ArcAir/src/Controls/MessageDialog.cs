/*
 * Builds the whole dialog in code: the message code's name as title, the wrapped text above one
 * default button named after the button type, and a DialogResult of true when that button is
 * clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace ArcAir.Controls
{
    /// <summary>
    /// Modal message window with the text and the buttons of its ButtonType.
    /// </summary>
    public class MessageDialog : Window
    {
        public enum MessageCode
        {
            WrongFileType
        }

        public MessageDialog(string text, MessageCode code, MessageDialogBox.ButtonType buttons)
        {
            Title = code.ToString();
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;

            var okButton = new Button { Content = buttons.ToString(), IsDefault = true, MinWidth = 80, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
            // Setting DialogResult closes a window shown by ShowDialog and makes it return true;
            // closing by the title bar gives false.
            okButton.Click += (sender, e) => DialogResult = true;

            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = text, Margin = new Thickness(10), TextWrapping = TextWrapping.Wrap, MaxWidth = 400 });
            panel.Children.Add(okButton);
            Content = panel;
        }
    }
}
