/*
 * Exposes the company's details to a WPF settings view and stores them through DatabaseService.
 * Each property reads and writes the matching field of the object taken from Company.Instance, so
 * edits land there as soon as a binding sets them. SaveCommand then writes that whole object and
 * reports the outcome in a message box.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenteRix.Models;
using RenteRix.Services;

namespace RenteRix.ViewModels
{
    public class CompanySettingsViewModel : ObservableObject
    {
        private readonly Company _company;
        private readonly DatabaseService _dbService;

        public string Name
        {
            get => _company.Name;
            set => _company.Name = value;
        }

        public string Address
        {
            get => _company.Address;
            set => _company.Address = value;
        }

        public string ABN
        {
            get => _company.ABN;
            set => _company.ABN = value;
        }

        public string PhoneNumber
        {
            get => _company.PhoneNumber;
            set => _company.PhoneNumber = value;
        }

        public string Email
        {
            get => _company.Email;
            set => _company.Email = value;
        }

        public string Website
        {
            get => _company.Website;
            set => _company.Website = value;
        }

        public string BankDetails
        {
            get => _company.BankDetails;
            set => _company.BankDetails = value;
        }

        public string ThankYouMessage
        {
            get => _company.ThankYouMessage;
            set => _company.ThankYouMessage = value;
        }
        
        public double ShopNameFontSize
        {
            get => _company.ShopNameFontSize;
            set
            {
                // Only this property raises PropertyChanged, so bindings to the font size refresh
                // on change; the string properties raise none.
                _company.ShopNameFontSize = value;
                OnPropertyChanged(nameof(ShopNameFontSize));
            }
        }

        public IRelayCommand SaveCommand { get; }

        public CompanySettingsViewModel()
        {
            _company = Company.Instance;
            _dbService = new DatabaseService();
            // No can-execute check is passed, so Save stays enabled even when nothing has been
            // edited.
            SaveCommand = new RelayCommand(Save);
        }

        private void Save()
        {
            try
            {
                // Writes the whole object, including edits made since construction. Any exception
                // is shown to the user rather than rethrown, and the in-memory edits are kept.
                _dbService.SaveCompanySettings(_company);
                MessageBox.Show("Company information saved successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving company information: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
