/*
 * Backs an area maintenance screen: it loads all areas from the database service into an
 * observable list and uses one form field, CurrentName, both for adding and for renaming.
 * Selecting an area copies its name into the form and turns Save into an update; with no
 * selection, Save adds a new area. After every successful save or delete, the list is reloaded
 * from the database and the form is cleared, which also drops the selection. Whether the commands
 * are enabled is re-evaluated whenever the selection or the name changes.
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
    public class ManageAreasViewModel : ObservableObject
    {
        /// <summary>
        /// Resolved from App.ServiceProvider once in the constructor; every read and write below
        /// goes through it.
        /// </summary>
        private readonly DatabaseService _dbService;

        public ObservableCollection<Area> Areas { get; set; }

        private Area _selectedArea;
        public Area SelectedArea
        {
            get => _selectedArea;
            set
            {
                // SetProperty returns false when the same area is assigned again, so the form is
                // overwritten only on a real change.
                if (SetProperty(ref _selectedArea, value))
                {
                    if (value != null)
                    {
                        CurrentName = value.Name;
                    }
                    else
                    {
                        // Deselecting empties the name. ClearForm sets SelectedArea to null again,
                        // but that second assignment changes nothing, so SetProperty returns false
                        // and the recursion stops after one level.
                        ClearForm();
                    }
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
                    SaveCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public IRelayCommand SaveCommand { get; }
        public IRelayCommand DeleteCommand { get; }
        public IRelayCommand ClearFormCommand { get; }

        public ManageAreasViewModel()
        {
            _dbService = App.ServiceProvider.GetService<DatabaseService>();
            Areas = new ObservableCollection<Area>();
            SaveCommand = new RelayCommand(Save, CanSave);
            DeleteCommand = new RelayCommand(Delete, CanDelete);
            ClearFormCommand = new RelayCommand(ClearForm);
            LoadAreas();
        }

        private void LoadAreas()
        {
            Areas.Clear();
            var areas = _dbService.GetAreas();
            foreach (var area in areas)
            {
                Areas.Add(area);
            }
        }

        private void ClearForm()
        {
            CurrentName = string.Empty;
            SelectedArea = null;
            SaveCommand.NotifyCanExecuteChanged();
            DeleteCommand.NotifyCanExecuteChanged();
        }

        private bool CanSave()
        {
            // A name of only spaces, such as three blanks, counts as empty, so Save stays
            // disabled.
            return !string.IsNullOrWhiteSpace(CurrentName?.Trim());
        }

        private bool CanDelete()
        {
            return SelectedArea != null;
        }

        private void Save()
        {
            if (string.IsNullOrWhiteSpace(CurrentName?.Trim()))
            {
                MessageBox.Show("Name is required.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                if (SelectedArea == null) // New Area
                {
                    // The duplicate check runs against the loaded list, ignores case and trims the
                    // input: typing ' north ' when 'North' exists is rejected.
                    if (Areas.Any(a => a.Name.Equals(CurrentName.Trim(), StringComparison.OrdinalIgnoreCase)))
                    {
                        MessageBox.Show("An area with this name already exists.", "Duplicate Name", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    var newArea = new Area { Name = CurrentName.Trim() };
                    _dbService.AddArea(newArea);
                    MessageBox.Show("New area added successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else // Existing Area
                {
                    // The first test lets a rename that changes only the case pass, such as
                    // 'north' to 'North'; any other new name must not match the name of an area
                    // with a different Id.
                    if (!SelectedArea.Name.Equals(CurrentName.Trim(), StringComparison.OrdinalIgnoreCase) &&
                        Areas.Any(a => a.Id != SelectedArea.Id && a.Name.Equals(CurrentName.Trim(), StringComparison.OrdinalIgnoreCase)))
                    {
                        MessageBox.Show("Another area with this name already exists.", "Duplicate Name", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // The update goes through a copy, so if UpdateArea throws, the selected object
                    // keeps the stored name.
                    _dbService.UpdateArea(new Area { Id = SelectedArea.Id, Name = CurrentName.Trim() });
                    MessageBox.Show("Area updated successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                // Reloading makes the list show the stored rows, and ClearForm then returns the
                // form to add mode.
                LoadAreas();
                ClearForm();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving area: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Delete()
        {
            // Guards against running without a selection, even though CanDelete already requires
            // one.
            if (SelectedArea != null)
            {
                if (MessageBox.Show($"Are you sure you want to delete {SelectedArea.Name}? This will remove the area from all restaurants assigned to it.",
                                    "Confirm Delete",
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // If DeleteArea throws, neither the reload nor ClearForm runs, so the
                        // selection stays and the error message can still read its name.
                        _dbService.DeleteArea(SelectedArea.Id);
                        LoadAreas();
                        ClearForm();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Could not delete {SelectedArea.Name}. Error: {ex.Message}", "Delete Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }
    }
}
