/*
 * Gate that App shows modally at startup; its DialogResult decides whether the main window opens
 * or the application shuts down. On construction it asks the shared PasswordManager whether a
 * password exists, and if none does, the window switches to a set-password mode with a blue
 * notice. Clicking the login button and pressing Enter in the password box both run AttemptLogin,
 * which either stores the first password or verifies the one entered.
 */
using RenteRix.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Input;

namespace RenteRix.Views
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        private readonly PasswordManager _passwordManager;
        /// <summary>
        /// Assigned only in the constructor, so the mode chosen when the window opens holds until
        /// it closes.
        /// </summary>
        private bool _isFirstTimeSetup;

        public LoginWindow()
        {
            InitializeComponent();

            _passwordManager = App.ServiceProvider.GetService<PasswordManager>();

            // Check if this is the first time starting the app
            _isFirstTimeSetup = !_passwordManager.IsPasswordSet();

            if (_isFirstTimeSetup)
            {
                Title = "Set Password";
                MessageTextBlock.Text = "This is the first time you're running the application. Please set a password.";
                MessageTextBlock.Foreground = System.Windows.Media.Brushes.Blue;
                MessageTextBlock.Visibility = Visibility.Visible;
                LoginButton.Content = "Set Password";
            }
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            AttemptLogin();
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                AttemptLogin();
            }
        }

        private void AttemptLogin()
        {
            string enteredPassword = PasswordBox.Password;

            if (string.IsNullOrWhiteSpace(enteredPassword))
            {
                ShowError("Please enter a password.");
                return;
            }

            // In setup mode any non-blank entry of four or more characters is stored and accepted
            // without a confirmation field; "abc" is rejected and "abcd" succeeds.
            if (_isFirstTimeSetup)
            {
                if (enteredPassword.Length < 4)
                {
                    ShowError("Password must be at least 4 characters long.");
                    return;
                }

                _passwordManager.SetInitialPassword(enteredPassword);
                DialogResult = true;
                Close();
            }
            else if (_passwordManager.VerifyPassword(enteredPassword))
            {
                DialogResult = true;
                Close();
            }
            else
            {
                ShowError("Incorrect password. Please try again.");
                PasswordBox.Clear();
                PasswordBox.Focus();
            }
        }

        private void ShowError(string message)
        {
            MessageTextBlock.Text = message;
            // Red replaces the blue used for the first-run notice, so errors stand apart from that
            // message.
            MessageTextBlock.Foreground = System.Windows.Media.Brushes.Red;
            MessageTextBlock.Visibility = Visibility.Visible;
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
