/*
 * Asks for the developer tools password and returns a true dialog result only when the entered
 * text hashes to a fixed stored value. On a wrong password the dialog stays open and shows an
 * error message.
 */
using System.Windows;
using System.Windows.Controls;
using Arc.Common.Util;
using ArcAir.Resources;

namespace ArcAir
{
    public partial class DevToolsPasswordDialog : Window
    {
        /// <summary>
        /// Tracks which of the two controls is visible, so OnUnlockClick reads the password from
        /// that one.
        /// </summary>
        private bool _showPassword = false;

        public DevToolsPasswordDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            PwdBox.Focus();
        }

        private void BtnTogglePassword_Click(object sender, RoutedEventArgs e)
        {
            // Each toggle copies the text into the control being shown, so both stay in step. The
            // caret is placed at the end of the revealed text.
            _showPassword = !_showPassword;
            if (_showPassword)
            {
                PwdTextBox.Text = PwdBox.Password;
                PwdBox.Visibility = Visibility.Collapsed;
                PwdTextBox.Visibility = Visibility.Visible;
                PwdTextBox.Focus();
                PwdTextBox.CaretIndex = PwdTextBox.Text.Length;
            }
            else
            {
                PwdBox.Password = PwdTextBox.Text;
                PwdTextBox.Visibility = Visibility.Collapsed;
                PwdBox.Visibility = Visibility.Visible;
                PwdBox.Focus();
            }
        }

        private void OnUnlockClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (VerifyPassword(_showPassword ? PwdTextBox.Text : PwdBox.Password))
            {
                // Setting DialogResult closes a window opened with ShowDialog and returns true to
                // its caller.
                DialogResult = true;
            }
            else
            {
                ErrorText.Text = Strings.Incorrect_Password;
                ErrorText.Visibility = Visibility.Visible;
            }
        }

        private static bool VerifyPassword(string password)
        {
            // Hashes the input with a fixed salt through EncryptAndDecrypt.HashPassword and
            // compares the result to a fixed string by plain equality.
            return EncryptAndDecrypt.HashPassword(password, "DEVTOOLS_SALT_PLACEHOLDER") == "DEVTOOLS_PASSWORD_HASH_PLACEHOLDER";
        }
    }
}
