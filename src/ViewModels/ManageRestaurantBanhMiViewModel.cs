/*
 * Edits which banh mi types each restaurant offers. Restaurants are loaded once at construction;
 * picking one fills two lists from the database service: the types already assigned to it and the
 * rest. Assigning moves a type from the available list through the database and then reloads both
 * lists; removing does the same in the other direction. After each write, the code reads the
 * association back from the database and reports success or a warning depending on what it finds.
 * The selected item in each list controls whether the assign or remove command is enabled.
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
    public class ManageRestaurantBanhMiViewModel : ObservableObject
    {
        private readonly DatabaseService _dbService;

        /// <summary>
        /// Get-only and created with the object, so bindings keep the same collection instances,
        /// and loading only clears and refills them.
        /// </summary>
        public ObservableCollection<Restaurant> Restaurants { get; } = new ObservableCollection<Restaurant>();
        public ObservableCollection<BanhMiType> AssignedBanhMiTypes { get; } = new ObservableCollection<BanhMiType>();
        public ObservableCollection<BanhMiType> AvailableBanhMiTypes { get; } = new ObservableCollection<BanhMiType>();

        private Restaurant _selectedRestaurant;
        public Restaurant SelectedRestaurant
        {
            get => _selectedRestaurant;
            set
            {
                // Only a non-null restaurant reloads the lists; setting it to null leaves the
                // previous restaurant's assigned and available types in place.
                if (SetProperty(ref _selectedRestaurant, value))
                {
                    if (value != null)
                    {
                        LoadBanhMiTypesForRestaurant();
                    }
                }
            }
        }

        private BanhMiType _selectedAssignedBanhMiType;
        public BanhMiType SelectedAssignedBanhMiType
        {
            get => _selectedAssignedBanhMiType;
            set
            {
                if (SetProperty(ref _selectedAssignedBanhMiType, value))
                {
                    RemoveBanhMiTypeCommand.NotifyCanExecuteChanged();
                }
            }
        }

        private BanhMiType _selectedAvailableBanhMiType;
        public BanhMiType SelectedAvailableBanhMiType
        {
            get => _selectedAvailableBanhMiType;
            set
            {
                if (SetProperty(ref _selectedAvailableBanhMiType, value))
                {
                    AssignBanhMiTypeCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public IRelayCommand AssignBanhMiTypeCommand { get; }
        public IRelayCommand RemoveBanhMiTypeCommand { get; }

        public ManageRestaurantBanhMiViewModel()
        {
            // GetRequiredService throws if the service is not registered, so construction fails at
            // once instead of at first use.
            _dbService = App.ServiceProvider.GetRequiredService<DatabaseService>();
            AssignBanhMiTypeCommand = new RelayCommand(AssignBanhMiType, CanAssignBanhMiType);
            RemoveBanhMiTypeCommand = new RelayCommand(RemoveBanhMiType, CanRemoveBanhMiType);
            LoadRestaurants();
        }

        private void LoadRestaurants()
        {
            Restaurants.Clear();
            foreach (var restaurant in _dbService.GetRestaurants())
            {
                Restaurants.Add(restaurant);
            }
        }

        private void LoadBanhMiTypesForRestaurant()
        {
            // Both lists are rebuilt from the database each time, so they follow the stored
            // associations rather than local edits.
            if (SelectedRestaurant == null) return;

            AssignedBanhMiTypes.Clear();
            AvailableBanhMiTypes.Clear();

            var assignedTypes = _dbService.GetBanhMiTypesForRestaurant(SelectedRestaurant.Id);
            foreach (var type in assignedTypes)
            {
                AssignedBanhMiTypes.Add(type);
            }

            var availableTypes = _dbService.GetBanhMiTypesNotAssociatedWithRestaurant(SelectedRestaurant.Id);
            foreach (var type in availableTypes)
            {
                AvailableBanhMiTypes.Add(type);
            }
        }

        private bool CanAssignBanhMiType()
        {
            // Needs both a restaurant and an item in the available list; only the
            // available-selection setter re-notifies this command.
            return SelectedRestaurant != null && SelectedAvailableBanhMiType != null;
        }

        private void AssignBanhMiType()
        {
            if (!CanAssignBanhMiType()) return;

            try
            {
                // The Ids are captured into locals because the selection is cleared next and the
                // later check still needs them.
                int restaurantId = SelectedRestaurant.Id;
                int banhMiTypeId = SelectedAvailableBanhMiType.Id;

                _dbService.AssociateBanhMiTypeWithRestaurant(restaurantId, banhMiTypeId);
                
                // Clear selection before updating lists
                SelectedAvailableBanhMiType = null;
                
                // Refresh lists
                LoadBanhMiTypesForRestaurant();

                // Verify the assignment
                var assignedTypes = _dbService.GetBanhMiTypesForRestaurant(restaurantId);
                // A second read of the assigned types confirms the write: finding the Id means
                // success, otherwise a warning is shown even though no exception was raised.
                bool wasAssigned = assignedTypes.Any(b => b.Id == banhMiTypeId);

                if (!wasAssigned)
                {
                    MessageBox.Show("Warning: The banh mi type does not appear to be associated with the restaurant after assignment.",
                        "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    MessageBox.Show($"Banh mi type successfully assigned to restaurant.",
                        "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error assigning banh mi type: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private bool CanRemoveBanhMiType()
        {
            // Mirrors CanAssignBanhMiType for the assigned list; the assigned-selection setter
            // re-notifies this command.
            return SelectedRestaurant != null && SelectedAssignedBanhMiType != null;
        }

        private void RemoveBanhMiType()
        {
            if (!CanRemoveBanhMiType()) return;

            try
            {
                int restaurantId = SelectedRestaurant.Id;
                int banhMiTypeId = SelectedAssignedBanhMiType.Id;
                // The object is kept because the selection is cleared before the database call and
                // the lists are updated with it afterwards.
                var typeToRemove = SelectedAssignedBanhMiType;

                // Clear selection before updating lists
                SelectedAssignedBanhMiType = null;

                // The service reports the outcome as a bool; false stops here, with the selection
                // already cleared and the lists unchanged.
                var success = _dbService.RemoveBanhMiTypeFromRestaurantDirect(restaurantId, banhMiTypeId);
                
                if (!success)
                {
                    MessageBox.Show("Failed to remove the banh mi type from the restaurant. The database operation did not complete successfully.",
                        "Database Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Update UI collections
                AssignedBanhMiTypes.Remove(typeToRemove);
                // Moving the object locally updates both lists at once; the reload that follows
                // then rebuilds them from the database.
                AvailableBanhMiTypes.Add(typeToRemove);

                // Refresh lists
                LoadBanhMiTypesForRestaurant();

                // Verify the removal
                using (var connection = new Microsoft.Data.Sqlite.SqliteConnection(_dbService.GetConnectionString()))
                {
                    // Verification opens its own SQLite connection from the service's connection
                    // string and directly counts the rows in RestaurantBanhMiTypes for this pair.
                    connection.Open();
                    var verifyQuery = @"
                        SELECT COUNT(*) FROM RestaurantBanhMiTypes 
                        WHERE RestaurantId = @RestaurantId AND BanhMiTypeId = @BanhMiTypeId";

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = verifyQuery;
                        command.Parameters.AddWithValue("@RestaurantId", restaurantId);
                        command.Parameters.AddWithValue("@BanhMiTypeId", banhMiTypeId);

                        var result = command.ExecuteScalar();
                        // A null scalar is treated as a count of 0; any count above 0 means the
                        // pair is still stored, so a count of 1 gives the warning.
                        var count = result != null ? Convert.ToInt32(result) : 0;
                        
                        if (count > 0)
                        {
                            MessageBox.Show("Warning: The banh mi type is still associated with the restaurant in the database after removal attempt.",
                                "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            MessageBox.Show($"Banh mi type successfully removed from restaurant and verified in database.",
                                "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error removing banh mi type: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
