/*
 * Records returned banh mi for restaurants that accept returns and lists the returns already
 * recorded. Only restaurants with AllowsReturns set are offered. Choosing one loads its banh mi
 * types and returned items, and clearing the choice empties both lists. The date filters and the
 * unapplied-only switch reload the returned-items list when they change, always scoped to the
 * selected restaurant. Adding a return builds a ReturnedItem from the form and the selected type,
 * stores it and refreshes the list; deleting is limited to returns not yet applied as credit and
 * asks for confirmation first.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenteRix.Models;
using RenteRix.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace RenteRix.ViewModels
{
    public class ManageReturnsViewModel : ObservableObject
    {
        private readonly DatabaseService _dbService;

        /// <summary>
        /// These collections are get-only and initialised here, so the instances bound by the view
        /// never change; the loaders only call Clear and Add.
        /// </summary>
        public ObservableCollection<Restaurant> Restaurants { get; } = new();
        public ObservableCollection<BanhMiType> BanhMiTypes { get; } = new();
        public ObservableCollection<ReturnedItem> ReturnedItems { get; } = new();

        private Restaurant? _selectedRestaurant;
        public Restaurant? SelectedRestaurant
        {
            get => _selectedRestaurant;
            set
            {
                if (SetProperty(ref _selectedRestaurant, value))
                {
                    if (value != null)
                    {
                        // Both loaders read SelectedRestaurant, which SetProperty has already
                        // updated at this point.
                        LoadBanhMiTypesForRestaurant();
                        LoadReturnedItems();
                    }
                    else
                    {
                        BanhMiTypes.Clear();
                        ReturnedItems.Clear();
                    }
                    // Adding a return requires a restaurant, so the button state follows the
                    // selection.
                    AddReturnCommand.NotifyCanExecuteChanged();
                }
            }
        }

        private BanhMiType? _selectedBanhMiType;
        public BanhMiType? SelectedBanhMiType
        {
            get => _selectedBanhMiType;
            set
            {
                if (SetProperty(ref _selectedBanhMiType, value))
                {
                    AddReturnCommand.NotifyCanExecuteChanged();
                }
            }
        }

        private ReturnedItem? _selectedReturnedItem;
        public ReturnedItem? SelectedReturnedItem
        {
            get => _selectedReturnedItem;
            set
            {
                if (SetProperty(ref _selectedReturnedItem, value))
                {
                    // Delete is enabled only for a selected row that has not yet been applied as
                    // credit.
                    DeleteReturnCommand.NotifyCanExecuteChanged();
                }
            }
        }

        private DateTime _returnDate = DateTime.Today;
        public DateTime ReturnDate
        {
            get => _returnDate;
            set => SetProperty(ref _returnDate, value);
        }

        /// <summary>
        /// Defaults to the day before ReturnDate's default, so a fresh form describes items
        /// delivered yesterday and returned today.
        /// </summary>
        private DateTime _originalDeliveryDate = DateTime.Today.AddDays(-1);
        public DateTime OriginalDeliveryDate
        {
            get => _originalDeliveryDate;
            set => SetProperty(ref _originalDeliveryDate, value);
        }

        private int _quantity = 1;
        public int Quantity
        {
            get => _quantity;
            set
            {
                // Values below 1 are refused with a warning and the stored value is left
                // unchanged, so Quantity stays at least 1; entering 0 when it is 3 keeps 3.
                if (value < 1)
                {
                    MessageBox.Show("Quantity must be at least 1.", "Invalid Quantity", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                SetProperty(ref _quantity, value);
            }
        }

        private DateTime? _startFilterDate;
        public DateTime? StartFilterDate
        {
            get => _startFilterDate;
            set
            {
                // Each filter change re-queries the database immediately; with no restaurant
                // selected, the list is only cleared.
                if (SetProperty(ref _startFilterDate, value))
                {
                    LoadReturnedItems();
                }
            }
        }

        private DateTime? _endFilterDate;
        public DateTime? EndFilterDate
        {
            get => _endFilterDate;
            set
            {
                if (SetProperty(ref _endFilterDate, value))
                {
                    LoadReturnedItems();
                }
            }
        }

        /// <summary>
        /// Starts true, so by default only returns not yet applied as credit are listed.
        /// </summary>
        private bool _showOnlyUnapplied = true;
        public bool ShowOnlyUnapplied
        {
            get => _showOnlyUnapplied;
            set
            {
                if (SetProperty(ref _showOnlyUnapplied, value))
                {
                    LoadReturnedItems();
                }
            }
        }

        public IRelayCommand AddReturnCommand { get; }
        public IRelayCommand DeleteReturnCommand { get; }
        public IRelayCommand ClearFiltersCommand { get; }

        public ManageReturnsViewModel()
        {
            // GetRequiredService throws at construction if DatabaseService is not registered.
            _dbService = App.ServiceProvider.GetRequiredService<DatabaseService>();

            AddReturnCommand = new RelayCommand(AddReturn, CanAddReturn);
            DeleteReturnCommand = new RelayCommand(DeleteReturn, CanDeleteReturn);
            ClearFiltersCommand = new RelayCommand(ClearFilters);

            // Only restaurants load up front; types and returned items wait for a selection.
            LoadRestaurants();
        }

        private void LoadRestaurants()
        {
            Restaurants.Clear();
            foreach (var restaurant in _dbService.GetRestaurants())
            {
                // Restaurants without AllowsReturns never appear in the picker, which limits
                // returns to eligible restaurants.
                if (restaurant.AllowsReturns)
                {
                    Restaurants.Add(restaurant);
                }
            }
        }

        private void LoadBanhMiTypesForRestaurant()
        {
            BanhMiTypes.Clear();
            if (SelectedRestaurant != null)
            {
                foreach (var type in _dbService.GetBanhMiTypesForRestaurant(SelectedRestaurant.Id))
                {
                    BanhMiTypes.Add(type);
                }
            }
        }


        private void LoadReturnedItems()
        {
            ReturnedItems.Clear();
            if (SelectedRestaurant != null)
            {
                // Null dates are passed as they are; GetReturnedItems decides how the range and
                // the unapplied flag filter rows.
                foreach (var item in _dbService.GetReturnedItems(SelectedRestaurant.Id, StartFilterDate, EndFilterDate, ShowOnlyUnapplied))
                {
                    ReturnedItems.Add(item);
                }
            }
        }

        private bool CanAddReturn()
        {
            // Given the Quantity setter, Quantity > 0 always holds, so the button turns on once
            // both a listed restaurant and a banh mi type are chosen.
            return SelectedRestaurant != null && SelectedRestaurant.AllowsReturns && SelectedBanhMiType != null && Quantity > 0;
        }

        private void AddReturn()
        {
            // Applies the command's own rule again, so a call made while the command is disabled
            // does nothing.
            if (!CanAddReturn()) return;
            if (SelectedRestaurant == null || !SelectedRestaurant.AllowsReturns) // Double check, though CanExecute should prevent this
            {
                MessageBox.Show("This restaurant is not allowed to return banh mi.", "Returns Not Allowed", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // Restaurant and type names are stored next to their Ids. New returns start
                // unapplied, so they show under the default unapplied-only filter.
                var returnedItem = new ReturnedItem
                {
                    RestaurantId = SelectedRestaurant.Id,
                    RestaurantName = SelectedRestaurant.Name, // For display
                    BanhMiTypeId = SelectedBanhMiType!.Id,
                    BanhMiTypeName = SelectedBanhMiType.Name, // For display
                    Quantity = Quantity,
                    ReturnDate = ReturnDate,
                    OriginalDeliveryDate = OriginalDeliveryDate,
                    UnitPrice = SelectedBanhMiType.SellingPrice, // Use current selling price
                    AppliedAsCredit = false
                };

                _dbService.AddReturnedItem(returnedItem);
                // Reset only after a successful insert; on failure the entered quantity stays for
                // a retry.
                Quantity = 1; // Reset quantity
                LoadReturnedItems(); // Refresh grid
                MessageBox.Show("Return recorded successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error recording return: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private bool CanDeleteReturn()
        {
            return SelectedReturnedItem != null && !SelectedReturnedItem.AppliedAsCredit;
        }

        private void DeleteReturn()
        {
            if (!CanDeleteReturn()) return;

            if (SelectedReturnedItem!.AppliedAsCredit)
            {
                MessageBox.Show("Cannot delete a return that has already been applied as credit.", "Cannot Delete", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (MessageBox.Show("Are you sure you want to delete this returned item record?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                try
                {
                    // The record is addressed by Id; on success the list is re-queried with the
                    // current filters.
                    _dbService.DeleteReturnedItem(SelectedReturnedItem.Id);
                    LoadReturnedItems(); // Refresh grid
                    MessageBox.Show("Return record deleted successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error deleting return record: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Each assignment that changes a value triggers its own reload, so clearing all three
        /// filters can run LoadReturnedItems three times, and values that are already cleared
        /// trigger none.
        /// </summary>
        private void ClearFilters()
        {
            StartFilterDate = null;
            EndFilterDate = null;
            ShowOnlyUnapplied = true;
        }
    }
}
