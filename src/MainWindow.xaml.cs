/*
 * Hosts the main window, which App creates first but shows only after login succeeds; its menu
 * handlers either close the window or open the password-change dialog on top of it.
 */
using RenteRix.Models;
using RenteRix.Views;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace RenteRix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ChangePasswordMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Setting Owner ties the modal dialog to this window, so it stays above it while open.
            var changePasswordDialog = new ChangePasswordDialog
            {
                Owner = this
            };

            changePasswordDialog.ShowDialog();
        }
    }
}
