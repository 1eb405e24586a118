/*
 * Lets a signed-in user replace the password held by the shared PasswordManager taken from the App
 * service provider. Clicking the button and pressing Enter in the confirm box both run the same
 * validation. That validation checks the fields in a fixed order, stops at the first failure,
 * shows its message inline and focuses the box to fix. The dialog reports success and closes with
 * DialogResult true only when the manager accepts the current password.
 */
using RenteRix.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Input;

namespace RenteRix.Views
{
    /// <summary>
    /// Interaction logic for ChangePasswordDialog.xaml
    /// </summary>
    public partial class ChangePasswordDialog : Window
    {
        private readonly PasswordManager _passwordManager;

        public ChangePasswordDialog()
        {
            InitializeComponent();

            _passwordManager = App.ServiceProvider.GetService<PasswordManager>();

            // Set focus to the current password field when the window opens
            CurrentPasswordBox.Focus();
        }

        private void ChangePasswordButton_Click(object sender, RoutedEventArgs e)
        {
            AttemptChangePassword();
        }

        private void ConfirmPasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                AttemptChangePassword();
            }
        }

        /// <summary>
        /// The checks run top to bottom, so only one error shows at a time. Whitespace-only entries
        /// count as empty, but spaces inside a password count toward the four-character minimum, so
        /// "ab  " passes.
        /// </summary>
        private void AttemptChangePassword()
        {
            string currentPassword = CurrentPasswordBox.Password;
            string newPassword = NewPasswordBox.Password;
            string confirmPassword = ConfirmPasswordBox.Password;

            // Validate inputs
            if (string.IsNullOrWhiteSpace(currentPassword))
            {
                ShowError("Please enter your current password.");
                CurrentPasswordBox.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(newPassword))
            {
                ShowError("Please enter a new password.");
                NewPasswordBox.Focus();
                return;
            }

            if (newPassword.Length < 4)
            {
                ShowError("New password must be at least 4 characters long.");
                NewPasswordBox.Focus();
                return;
            }

            // On a mismatch only the confirmation box is cleared, which keeps the typed new
            // password for a retry.
            if (newPassword != confirmPassword)
            {
                ShowError("New password and confirmation do not match.");
                ConfirmPasswordBox.Clear();
                ConfirmPasswordBox.Focus();
                return;
            }

            // Attempt to change the password
            if (_passwordManager.ChangePassword(currentPassword, newPassword))
            {
                MessageBox.Show("Password changed successfully.", "Success",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                DialogResult = true;
                Close();
            }
            else
            {
                // A false result from ChangePassword is reported as a wrong current password; only
                // the current box is cleared, and the new and confirm values stay.
                ShowError("Current password is incorrect.");
                CurrentPasswordBox.Clear();
                CurrentPasswordBox.Focus();
            }
        }

        private void ShowError(string message)
        {
            MessageTextBlock.Text = message;
            MessageTextBlock.Visibility = Visibility.Visible;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
