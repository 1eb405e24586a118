/*
 * Backs a restaurant maintenance form. It loads all areas and restaurants from DatabaseService at
 * construction, copies the selected restaurant into editable form properties, and writes them back
 * as an insert or an update. Selecting a restaurant copies its fields and resolves its AreaId
 * against the loaded Areas list; clearing the selection empties the form. Save and Delete reload
 * the list from the database on success and then clear the form. Each change to the name or the
 * selection re-evaluates which commands are enabled, and results and errors are reported in modal
 * message boxes.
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
using System.Windows.Controls;
using Microsoft.Win32;

namespace RenteRix.ViewModels
{
    public class ManageRestaurantsViewModel : ObservableObject
    {
        /// <summary>
        /// Resolved from the application's service provider in the constructor; all reads and
        /// writes of restaurants and areas go through it.
        /// </summary>
        private readonly DatabaseService _dbService;

        /// <summary>
        /// Refilled with Clear and Add on each reload rather than reassigned, so bound views see
        /// collection change notifications.
        /// </summary>
        public ObservableCollection<Restaurant> Restaurants { get; set; }
        public ObservableCollection<Area> Areas { get; set; }

        private Restaurant? _selectedRestaurant;
        public Restaurant? SelectedRestaurant
        {
            get => _selectedRestaurant;
            set
            {
                // The form is refreshed only when the selection actually changes; reselecting the
                // same instance leaves unsaved edits in place.
                if (SetProperty(ref _selectedRestaurant, value))
                {
                    if (value != null)
                    {
                        CurrentName = value.Name;
                        CurrentAddress = value.Address;
                        IsLongOrderRestaurant = value.IsLongOrderRestaurant;
                        AllowsReturns = value.AllowsReturns;

                        if (value.AreaId.HasValue)
                        {
                            // Matches by Id against the Areas loaded at construction; if the
                            // restaurant's area is not in that list, FirstOrDefault yields null
                            // and the area selector ends up empty.
                            SelectedArea = Areas.FirstOrDefault(a => a.Id == value.AreaId.Value);
                        }
                        else
                        {
                            SelectedArea = null;
                        }
                    }
                    else
                    {
                        // Deselecting resets every field, so the next Save creates a new
                        // restaurant instead of updating one.
                        ClearForm();
                    }

                    // Delete depends on having a selection; Save is re-queried too because the
                    // name may have just been replaced.
                    DeleteCommand.NotifyCanExecuteChanged();
                    SaveCommand.NotifyCanExecuteChanged();
                }
            }
        }

        private string _currentName = string.Empty;
        public string CurrentName
        {
            get => _currentName;
            set
            {
                if (SetProperty(ref _currentName, value))
                {
                    // Save's enabled state depends on the name, so each edit re-evaluates it.
                    SaveCommand.NotifyCanExecuteChanged();
                }
            }
        }

        private string _currentAddress = string.Empty;
        public string CurrentAddress
        {
            get => _currentAddress;
            set => SetProperty(ref _currentAddress, value);
        }

        private bool _isLongOrderRestaurant;
        public bool IsLongOrderRestaurant
        {
            get => _isLongOrderRestaurant;
            set => SetProperty(ref _isLongOrderRestaurant, value);
        }

        private bool _allowsReturns;
        public bool AllowsReturns
        {
            get => _allowsReturns;
            set => SetProperty(ref _allowsReturns, value);
        }

        private Area? _selectedArea;
        public Area? SelectedArea
        {
            get => _selectedArea;
            set => SetProperty(ref _selectedArea, value);
        }

        public IRelayCommand SaveCommand { get; }
        public IRelayCommand DeleteCommand { get; }
        public IRelayCommand ClearFormCommand { get; }

        public ManageRestaurantsViewModel()
        {
            // DatabaseService must be registered in App.ServiceProvider; otherwise GetService
            // returns null and the loads below fail on it.
            _dbService = App.ServiceProvider.GetService<DatabaseService>()!;
            Restaurants = new ObservableCollection<Restaurant>();
            Areas = new ObservableCollection<Area>();

            SaveCommand = new RelayCommand(Save, CanSave);
            DeleteCommand = new RelayCommand(Delete, CanDelete);
            ClearFormCommand = new RelayCommand(ClearForm);

            // Areas are loaded before restaurants, so the area lookup in the SelectedRestaurant
            // setter has a list to search once the user picks a restaurant.
            LoadAreas();
            LoadRestaurants();
        }

        private void LoadAreas()
        {
            Areas.Clear();
            foreach (var area in _dbService.GetAreas())
            {
                Areas.Add(area);
            }
        }

        private void LoadRestaurants()
        {
            Restaurants.Clear();
            foreach (var r in _dbService.GetRestaurants()) { Restaurants.Add(r); }
        }

        /// <summary>
        /// Puts the form into new-restaurant mode. When a restaurant was selected, setting
        /// SelectedRestaurant to null re-enters ClearForm through the setter. The nested call finds
        /// the selection already null, so SetProperty returns false and the recursion stops after
        /// one level.
        /// </summary>
        private void ClearForm()
        {
            CurrentName = string.Empty;
            CurrentAddress = string.Empty;
            IsLongOrderRestaurant = false;
            AllowsReturns = false;
            SelectedArea = null;
            SelectedRestaurant = null;
            SaveCommand.NotifyCanExecuteChanged();
            DeleteCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Whitespace-only names such as "   " disable Save, the same rule Save itself checks
        /// first.
        /// </summary>
        private bool CanSave() => !string.IsNullOrWhiteSpace(CurrentName?.Trim());
        private bool CanDelete() => SelectedRestaurant != null;

        private void Save()
        {
            // A blank name stops here with a message, and nothing is written.
            if (string.IsNullOrWhiteSpace(CurrentName?.Trim()))
            {
                MessageBox.Show("Name is required.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                if (SelectedRestaurant == null)
                {
                    // Insert path: names are compared trimmed and case-insensitively against the
                    // list LoadRestaurants last read, so "Pho Corner " is rejected when "pho
                    // corner" is already listed.
                    if (Restaurants.Any(r => r.Name.Equals(CurrentName.Trim(), StringComparison.OrdinalIgnoreCase)))
                    {
                        MessageBox.Show("A restaurant with this name already exists.", "Duplicate Name", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    var newRestaurant = new Restaurant
                    {
                        Name = CurrentName.Trim(),
                        Address = CurrentAddress?.Trim(),
                        AreaId = SelectedArea?.Id,
                        IsLongOrderRestaurant = IsLongOrderRestaurant,
                        AllowsReturns = AllowsReturns
                    };

                    // AreaName is filled only when an area is chosen; otherwise it keeps the
                    // Restaurant default.
                    if (SelectedArea != null) { newRestaurant.AreaName = SelectedArea.Name; }

                    _dbService.AddRestaurant(newRestaurant);
                    MessageBox.Show("New restaurant added successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // Update path: if the trimmed name equals the current one ignoring case, for
                    // example when only its capitalisation changed, the duplicate check is
                    // skipped. Otherwise any other restaurant with that name, excluding this Id,
                    // blocks the update.
                    if (!SelectedRestaurant.Name.Equals(CurrentName.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        if (Restaurants.Any(r => r.Id != SelectedRestaurant.Id && r.Name.Equals(CurrentName.Trim(), StringComparison.OrdinalIgnoreCase)))
                        {
                            MessageBox.Show("Another restaurant with this name already exists.", "Duplicate Name", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }

                    // The update goes through a copy, so if UpdateRestaurant throws, the selected
                    // instance keeps the stored values.
                    _dbService.UpdateRestaurant(new Restaurant
                    {
                        Id = SelectedRestaurant.Id,
                        Name = CurrentName.Trim(),
                        Address = CurrentAddress?.Trim(),
                        AreaId = SelectedArea?.Id,
                        AreaName = SelectedArea?.Name,
                        IsLongOrderRestaurant = IsLongOrderRestaurant,
                        AllowsReturns = AllowsReturns
                    });
                    MessageBox.Show("Restaurant updated successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                // Reloading replaces every Restaurant instance, so the old selection no longer
                // belongs to the list, and ClearForm then drops it and resets the fields. Neither
                // step runs after an early return or a caught exception, so the user's input stays
                // in place.
                LoadRestaurants();
                ClearForm();
            }
            catch (Exception ex)
            {
                // Any failure from AddRestaurant or UpdateRestaurant lands here; the form keeps
                // its values for a retry.
                MessageBox.Show($"Error saving restaurant: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Delete()
        {
            if (SelectedRestaurant != null)
            {
                // Nothing is deleted unless the user answers Yes.
                var confirmResult = MessageBox.Show(
                    $"Are you sure you want to delete {SelectedRestaurant.Name}?",
                    "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (confirmResult == MessageBoxResult.Yes)
                {
                    try
                    {
                        // If DeleteRestaurant throws, the reload and clear are skipped, so the
                        // list and the selection stay as they were and the name can still be shown
                        // in the error message.
                        _dbService.DeleteRestaurant(SelectedRestaurant.Id);
                        LoadRestaurants();
                        ClearForm();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Could not delete {SelectedRestaurant.Name}. It might be used in existing orders. Error: {ex.Message}", "Delete Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }


    }
}
