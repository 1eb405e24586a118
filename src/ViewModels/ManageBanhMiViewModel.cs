/*
 * Backs the maintenance screen for banh mi types, each with a name, a selling price and a cost
 * price. The list is loaded from the database service. The form fields CurrentName,
 * CurrentSellingPrice and CurrentCostPrice serve both adding and editing: with a type selected,
 * Save updates it; otherwise Save adds a new one. Every successful save or delete reloads the list
 * from the database and clears the form, which also drops the selection. A change to any form
 * field or to the selection re-evaluates whether Save and Delete are enabled.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenteRix.Models;
using RenteRix.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace RenteRix.ViewModels
{
    public class ManageBanhMiViewModel : ObservableObject
    {
        /// <summary>
        /// Resolved from App.ServiceProvider once in the constructor; all reads and writes below go
        /// through it.
        /// </summary>
        private readonly DatabaseService _dbService;

        public ObservableCollection<BanhMiType> BanhMiTypes { get; set; }

        private BanhMiType _selectedBanhMiType;
        public BanhMiType SelectedBanhMiType
        {
            get => _selectedBanhMiType;
            set
            {
                if (SetProperty(ref _selectedBanhMiType, value))
                {
                    if (value != null)
                    {
                        // The backing fields are written directly, bypassing the setters, so
                        // SaveCommand is re-evaluated once below instead of once per field; the
                        // three OnPropertyChanged calls still update the bound form.
                        _currentName = value.Name;
                        _currentSellingPrice = value.SellingPrice;
                        _currentCostPrice = value.CostPrice;
                        OnPropertyChanged(nameof(CurrentName));
                        OnPropertyChanged(nameof(CurrentSellingPrice));
                        OnPropertyChanged(nameof(CurrentCostPrice));
                    }
                    else
                    {
                        // Resets the form to an empty name and zero prices. When ClearForm in turn
                        // assigns null to SelectedBanhMiType, the value is unchanged, so it does
                        // not recurse further.
                        ClearForm();
                    }
                    DeleteCommand.NotifyCanExecuteChanged();
                    SaveCommand.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Starts as null, unlike the prices, which start at 0; CanSave treats null the same as
        /// blank.
        /// </summary>
        private string _currentName;
        public string CurrentName
        {
            get => _currentName;
            set
            {
                if (SetProperty(ref _currentName, value))
                {
                    SaveCommand.NotifyCanExecuteChanged();
                }
            }
        }

        private decimal _currentSellingPrice;
        public decimal CurrentSellingPrice
        {
            get => _currentSellingPrice;
            set
            {
                if (SetProperty(ref _currentSellingPrice, value))
                {
                    SaveCommand.NotifyCanExecuteChanged();
                }
            }
        }

        private decimal _currentCostPrice;
        public decimal CurrentCostPrice
        {
            get => _currentCostPrice;
            set
            {
                if (SetProperty(ref _currentCostPrice, value))
                {
                    SaveCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public IRelayCommand SaveCommand { get; }
        public IRelayCommand DeleteCommand { get; }
        public IRelayCommand ClearFormCommand { get; }

        public ManageBanhMiViewModel()
        {
            _dbService = App.ServiceProvider.GetService<DatabaseService>();
            BanhMiTypes = new ObservableCollection<BanhMiType>();
            SaveCommand = new RelayCommand(Save, CanSave);
            // Delete is enabled exactly when a type is selected, and the selection setter
            // re-notifies this command.
            DeleteCommand = new RelayCommand(Delete, () => SelectedBanhMiType != null);
            ClearFormCommand = new RelayCommand(ClearForm);
            LoadBanhMiTypes();
        }

        private void LoadBanhMiTypes()
        {
            BanhMiTypes.Clear();
            var types = _dbService.GetBanhMiTypes();
            foreach (var type in types)
            {
                BanhMiTypes.Add(type);
            }
        }

        private void ClearForm()
        {
            CurrentName = string.Empty;
            // Zero prices keep Save disabled until both prices are set above 0.
            CurrentSellingPrice = 0;
            CurrentCostPrice = 0;
            SelectedBanhMiType = null;
            SaveCommand.NotifyCanExecuteChanged();
            DeleteCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Save needs a name and both prices above 0. Example: name
        /// "Pork", selling 3.50, cost 0 is not saveable.
        /// </summary>
        private bool CanSave()
        {
            return !(string.IsNullOrWhiteSpace(CurrentName) ||
                     CurrentSellingPrice <= 0 ||
                     CurrentCostPrice <= 0);
        }

        private void Save()
        {
            // Repeats the CanSave rule, so a call that reaches Save with invalid values still
            // stops with a message instead of writing.
            if (string.IsNullOrWhiteSpace(CurrentName) || CurrentSellingPrice <= 0 || CurrentCostPrice <= 0)
            {
                MessageBox.Show("Name, Selling Price, and Cost Price are required and must be positive.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                if (SelectedBanhMiType == null) // New BanhMiType
                {
                    // The name is compared as typed, without trimming, and ignoring case: 'pork'
                    // matches an existing 'Pork', but 'Pork ' does not.
                    if (BanhMiTypes.Any(bmt => bmt.Name.Equals(CurrentName, StringComparison.OrdinalIgnoreCase)))
                    {
                        MessageBox.Show("A Banh Mi type with this name already exists.", "Duplicate Name", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    var newBanhMiType = new BanhMiType { Name = CurrentName, SellingPrice = CurrentSellingPrice, CostPrice = CurrentCostPrice };
                    _dbService.AddBanhMiType(newBanhMiType);
                    MessageBox.Show("New Banh Mi type added successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else // Existing BanhMiType
                {
                    // Keeping the same name, in any case, skips the duplicate check, so price
                    // edits or a case change like 'pork' to 'Pork' pass straight through; a new
                    // name must differ from every other type's name.
                    if (!SelectedBanhMiType.Name.Equals(CurrentName, StringComparison.OrdinalIgnoreCase) &&
                        BanhMiTypes.Any(bmt => bmt.Id != SelectedBanhMiType.Id && bmt.Name.Equals(CurrentName, StringComparison.OrdinalIgnoreCase)))
                    {
                        MessageBox.Show("Another Banh Mi type with this name already exists.", "Duplicate Name", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    // The update goes through a copy, so if it throws, the bound object keeps the
                    // stored values.
                    _dbService.UpdateBanhMiType(new BanhMiType { Id = SelectedBanhMiType.Id, Name = CurrentName, SellingPrice = CurrentSellingPrice, CostPrice = CurrentCostPrice });
                    MessageBox.Show("Banh Mi type updated successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                // Reloads before clearing so the list reflects the stored rows when the form
                // returns to add mode.
                LoadBanhMiTypes();
                ClearForm();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving Banh Mi type: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Delete()
        {
            if (SelectedBanhMiType != null)
            {
                if (MessageBox.Show($"Are you sure you want to delete {SelectedBanhMiType.Name}?", "Confirm Delete",
                                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // When DeleteBanhMiType throws, the reload and ClearForm are skipped, so
                        // the selection remains for the error message and for another try.
                        _dbService.DeleteBanhMiType(SelectedBanhMiType.Id);
                        LoadBanhMiTypes();
                        ClearForm();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Could not delete {SelectedBanhMiType.Name}. It might be used in existing orders. Error: {ex.Message}", "Delete Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }
    }
}
