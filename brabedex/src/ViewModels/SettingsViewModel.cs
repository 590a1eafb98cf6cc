/*
 * Backs the settings page that edits the Cubs-to-Revit mapping configuration. The constructor
 * wires the commands, reads category names from the Revit document held by the main view model,
 * loads the mappings from the config file and selects the first one. Edits live in MapItemVM
 * objects until SaveSettings accepts them, rebuilds every MapItem through UpdateModel and writes
 * the whole configuration back to file. Changing the selected mapping or leaving the page first
 * checks for unsaved changes and asks whether to save, discard or cancel.
 */
using brabedex.Models.Mapper;
using brabedex.Utils;
using brabedex.ViewModels.Mapper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace brabedex.ViewModels
{
    public class SettingsViewModel : TrackableVM
    {
        private readonly MainViewModel _mainVm;
        /// <summary>
        /// SaveSettings and NavPreviousView read this field directly, so their checks bypass the
        /// prompting setter.
        /// </summary>
        private MapItemVM _selectedMapping;
        private ObservableCollection<MapItemVM> mappingItems;

        public ICommand SaveSettingsCommand { get; }
        public ICommand ReturnPreviousViewCommand { get; }
        public ICommand NewPropertyCommand { get; }
        public ICommand RemovePropertyCommand { get; }

        public ICommand NewMappingCommand { get;  }
        public ICommand RemoveMappingCommand { get;  }

        /// <summary>
        /// Switching away from a mapping with unsaved edits asks first. Yes saves the settings to
        /// the config file, as leaving the page does. No reverts the outgoing mapping.
        /// </summary>
        public MapItemVM SelectedMapping { get => _selectedMapping; set 
            {
                if (_selectedMapping != null && _selectedMapping.HasChanges())
                {
                    MessageBoxResult result = MessageBox.Show(
                        "Do you want to save changes before closing?", "Unsaved Changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);

                    switch (result)
                    {
                        case MessageBoxResult.Yes :
                            // Saves the whole configuration, not just the outgoing mapping, before
                            // the selection moves on.
                            SaveSettings();
                            _selectedMapping = value;
                            OnPropertyChanged(nameof(SelectedMapping));
                            break;
                        case MessageBoxResult.No:
                            // Only the outgoing mapping is reverted; this object's own pending
                            // edits stay as they are.
                            _selectedMapping.Revert();
                            _selectedMapping = value;
                            OnPropertyChanged(nameof(SelectedMapping));
                            break;
                        // Any result other than Yes or No, such as Cancel or closing the box,
                        // keeps the old selection. Raising the change anyway makes bound controls
                        // read the old value back.
                        default:
                            OnPropertyChanged(nameof(SelectedMapping));
                            break;
                    }
                }
                else
                {
                    _selectedMapping = value;
                    OnPropertyChanged(nameof(SelectedMapping));
                }

            } }

        public ObservableCollection<string> AllCategories { get; set; }

        public ObservableCollection<MapItemVM> MappingItems { get => mappingItems; set
            {
                SetAndTrack(ref mappingItems, value);
                OnPropertyChanged(nameof(MappingItems));
            } }
        public SettingsViewModel(MainViewModel vm)
        {
            _mainVm = vm;
            ReturnPreviousViewCommand = new RelayCommand(NavPreviousView);
            SaveSettingsCommand = new RelayCommand(SaveSettings);
            NewPropertyCommand = new RelayCommand(NewProperty);
            RemovePropertyCommand = new RelayCommand(RemoveProperty);
            NewMappingCommand = new RelayCommand(NewMapping);
            RemoveMappingCommand = new RelayCommand(RemoveMapping);

            // Names are sorted with the default string comparer. The main view model's Revit
            // document must be available when this object is constructed.
            IOrderedEnumerable<string> cats = RevitExtensions.GetAllCategories(_mainVm.RvtDocument).Select(c => c.Name).Order();
            AllCategories = new ObservableCollection<string>(cats);

            LoadSettings();
            // Follows LoadSettings, so the MappingItems assignment made there is included in what
            // is accepted.
            AcceptChanges();

        }

        private void RemoveProperty(object propertyToRemove)
        {
            if (SelectedMapping?.Properties != null)
            {
                // A parameter that is not a PropertyMapVM becomes null after the cast.
                // MapItemVM.RemoveProperty then removes nothing but still replaces Properties.
                if(propertyToRemove != null)
                    SelectedMapping.RemoveProperty(propertyToRemove as PropertyMapVM);
            }
        }

        private void NewProperty(object parameter)
        {
            // Does nothing when no mapping is selected.
            SelectedMapping?.AddProperty();
        }
        private void NewMapping(object parameter)
        {
            MapItem item = MapItem.Empty;

            MapItemVM newMap = new(item);
            // MappingItems is replaced with an extended copy so the change passes through its
            // tracked setter. The new mapping is not selected.
            ObservableCollection<MapItemVM> updated = [..MappingItems.ToList()];

            updated?.Add(newMap);


            MappingItems = updated;
        }
        private void RemoveMapping(object parameter)
        {
            if (parameter != null)
            {
                MapItemVM toRemove = parameter as MapItemVM;
                ObservableCollection<MapItemVM> updated = [.. MappingItems.ToList()];


                // The index is looked up in the old collection, which has the same order as the
                // copy, so it also locates the item in updated. A null or unknown parameter gives
                // -1.
                int index = MappingItems.IndexOf(toRemove);
                // Cancel at the prompt below keeps an already removed mapping selected.
                if (index < 0) return;
                updated?.RemoveAt(index);
                MappingItems = updated;
                // Selects the neighbour before the removed item. Removing index 2 of four selects
                // the new index 1, removing index 0 selects the former second item, and an emptied
                // list selects null. This goes through the SelectedMapping setter, so a current
                // selection with unsaved changes still triggers the prompt.
                SelectedMapping = MappingItems.Count > 0 ? MappingItems[Math.Max(index - 1, 0)] : null;
            }
        }

        /// <summary>
        /// The default value lets the method be called without an argument as well as from
        /// SaveSettingsCommand.
        /// </summary>
        private void SaveSettings(object parameter = null)
        {
            // Only this object's own IsDirty and the selected mapping's changes are checked; edits
            // held by other mappings do not trigger a save on their own.
            if (IsDirty || (_selectedMapping != null && _selectedMapping.HasChanges()))
            {
                _selectedMapping?.SaveChanges();
                AcceptChanges();
                // UpdateModel reads each mapping's current field values whatever its dirty state,
                // so every mapping is written in its current list order.
                List<MapItem> items = [.. MappingItems.Select(i => i.UpdateModel())];
                var newConfig = new MapperConfig("cubs", "revit", items);

                Utils.Utils.UpdateConfigFileFromFolder(newConfig);
                MessageBox.Show("Settings Saved !", "Studio.example");
            }
        }

        private void NavPreviousView(object parameter)
        {
            if (IsDirty || (_selectedMapping != null && _selectedMapping.HasChanges()))
            {
                MessageBoxResult result = MessageBox.Show(
                    "Do you want to save changes before closing?", "Unsaved Changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);

                switch (result)
                {
                    case MessageBoxResult.Yes:
                        {
                            SaveSettings();
                            AcceptChanges();
                            break;
                        }
                    case MessageBoxResult.No:
                        {
                            RevertChanges();
                            // Reverts every mapping, not only the selected one.
                            foreach (var item in MappingItems)
                            {
                                item.Revert();
                            }
                            break;
                        }
                    default:
                        // If the user cancels, return without navigating
                        return;
                }
            }

            // Navigate to the previous view only if no cancellation occurred
            _mainVm.NavPreviousView();
        }
        private void LoadSettings()
        {
            MapperConfig mapperConfig = Utils.Utils.LoadMappingConfigFileFromFolder();
            // Mappings are ordered by Revit category descending, so a Walls mapping is listed
            // before a Doors mapping.
            MappingItems = new ObservableCollection<MapItemVM>([.. mapperConfig.MappingItems.Select(x => new MapItemVM(x)).OrderByDescending(i => i.ToType.RevitCategory)]);
            // With no stored mappings this selects null. _selectedMapping is still null at this
            // point, so no prompt is shown.
            SelectedMapping = MappingItems.FirstOrDefault();
        }

        public Dictionary<(string, string), MapItem> GetMappingDictionary()
        {
            // Keys come from each stored model, so view-model edits appear here only after
            // UpdateModel has written them. Two mappings with the same Type and Nature make
            // ToDictionary throw an ArgumentException.
            return MappingItems.Select(i => i.Model).ToDictionary(i => (i.FromType.Type, i.FromType.Nature));
        }
    }
}
