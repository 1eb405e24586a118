using Microsoft.Extensions.DependencyInjection;
using RenteRix.Services;
using RenteRix.Models;
using RenteRix.Views;
using System;
using System.Windows;

namespace RenteRix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Assigned once in the constructor. It stays null if container setup throws, and windows
        /// read it directly.
        /// </summary>
        public static ServiceProvider ServiceProvider { get; private set; }

        public App()
        {
            try
            {
                // Set up DI container
                var services = new ServiceCollection();

                // Register our services
                services.AddSingleton<DatabaseService>();
                services.AddTransient<InvoiceService>();
                // Singleton, so the login window and the password dialog share one PasswordManager
                // instance.
                services.AddSingleton<PasswordManager>();

                // Build the service provider
                ServiceProvider = services.BuildServiceProvider();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error initializing application: {ex.Message}", "Initialization Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Current.Shutdown();
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // Ensure DatabaseService is properly initialized
                var databaseService = ServiceProvider.GetRequiredService<DatabaseService>();

                if (databaseService == null)
                {
                    throw new InvalidOperationException("Database service could not be initialized.");
                }

                // Load company settings
                databaseService.LoadCompanySettings(Company.Instance);

                // Call the base OnStartup
                base.OnStartup(e);

                // Initialize the main window but don't show it yet
                MainWindow mainWindow = new MainWindow();

                // Show the login window
                var loginWindow = new LoginWindow();
                bool? loginResult = loginWindow.ShowDialog();

                // ShowDialog returns false or null when the dialog closes without DialogResult =
                // true, such as through Exit or the close box.
                if (loginResult != true)
                {
                    // User cancelled login, exit application
                    Current.Shutdown();
                    return;
                }

                // If login successful, show the main window
                mainWindow.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error starting application: {ex.Message}", "Startup Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Current.Shutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                // Clean up services if needed
                ServiceProvider?.Dispose();
            }
            catch
            {
                // Ignore cleanup errors
            }

            base.OnExit(e);
        }
    }
}
