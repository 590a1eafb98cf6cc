/*
 * Lists the buildings of a scenario's site model that already have a solved model, and turns the
 * user's pick into a generation run. InitBuilding must be called first: it stores the project and
 * scenario and fills Buildings, which the view binds to and from which SelectedBuilding is chosen.
 * The generate commands then read that shared state, fetch the site model and the chosen
 * building's solved model through ModelService, hand both to MainViewModel for loading, record a
 * scenario event and close the window. Any failure is logged and shown in a message box, and the
 * window stays open.
 */
using NLog;
using brabedex.Dtos;
using brabedex.Models.CubsModel;
using brabedex.Models.CubsModel.CubsObject;
using brabedex.Models.Project;
using brabedex.Models.Scenario;
using brabedex.Services.Events;
using brabedex.Services.Mapper;
using brabedex.Services.Model;
using Podium.Shared.Config;
using Podium.Shared.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace brabedex.ViewModels;

public class BuildingViewModel : BaseViewModel
{
    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    private readonly ModelService _modelService;
    private readonly ScenarioEventService _scenarioEventService;
    /// <summary>
    /// Owner view model that does the navigation, the actual model loading and the closing of the
    /// window for this view.
    /// </summary>
    private readonly MainViewModel _mainVm;
    /// <summary>
    /// Set only by InitBuilding; the generate commands rely on both, and SelectedProject is
    /// dereferenced with the null-forgiving operator when the event is tracked.
    /// </summary>
    public Project? SelectedProject { get; private set; }
    public Scenario? SelectedScenario { get; private set; }

    /// <summary>
    /// Replaced wholesale by InitBuilding so the view rebinds to an empty list before the new items
    /// are added.
    /// </summary>
    private ObservableCollection<SolvedBuildingItem> _buildings = new();
    public ObservableCollection<SolvedBuildingItem> Buildings
    {
        get => _buildings;
        set
        {
            _buildings = value;
            OnPropertyChanged(nameof(Buildings));
        }
    }

    private SolvedBuildingItem? _selectedBuilding;
    /// <summary>
    /// Setting this also updates IsBuildingSelected, so the view can enable the generate actions
    /// from a plain bool; null gives false.
    /// </summary>
    public SolvedBuildingItem? SelectedBuilding
    {
        get => _selectedBuilding;
        set
        {
            _selectedBuilding = value;
            OnPropertyChanged(nameof(SelectedBuilding));
            IsBuildingSelected = value != null;
        }
    }

    private bool _isBuildingSelected;
    public bool IsBuildingSelected
    {
        get => _isBuildingSelected;
        set
        {
            _isBuildingSelected = value;
            OnPropertyChanged(nameof(IsBuildingSelected));
        }
    }

    public ICommand NavScenarioViewCommand { get; }
    public ICommand GenerateDirectShapesCommand { get; }
    public ICommand GenerateSpatialCommand { get; }
    public ICommand GenerateStructuralCommand { get; }
    public ICommand GenerateServicesCommand { get; }

    /// <summary>
    /// Services are created here rather than passed in, so each view model has its own ModelService
    /// and ScenarioEventService. Each of the three discipline commands passes its own
    /// GenerationDiscipline value into the shared GenerateDiscipline handler.
    /// </summary>
    public BuildingViewModel(MainViewModel mainVm)
    {
        _mainVm = mainVm;
        _modelService = new ModelService();
        _scenarioEventService = new ScenarioEventService();

        NavScenarioViewCommand = new RelayCommand(_ => _mainVm.SwitchView(ViewType.Scenario));
        GenerateDirectShapesCommand = new RelayCommand(GenerateDirectShapes);
        GenerateSpatialCommand = new RelayCommand(_ => GenerateDiscipline(GenerationDiscipline.Spatial));
        GenerateStructuralCommand = new RelayCommand(_ => GenerateDiscipline(GenerationDiscipline.Structural));
        GenerateServicesCommand = new RelayCommand(_ => GenerateDiscipline(GenerationDiscipline.Services));
    }

    /// <summary>
    /// Resets the list and the selection before any lookup, so the previous scenario's buildings
    /// never linger, even when loading fails.
    /// </summary>
    public void InitBuilding(AuthDto auth, IAppConfig config, Project project, Scenario scenario)
    {
        SelectedProject = project;
        SelectedScenario = scenario;
        OnPropertyChanged(nameof(SelectedProject));
        OnPropertyChanged(nameof(SelectedScenario));

        Buildings = new ObservableCollection<SolvedBuildingItem>();
        SelectedBuilding = null;
        IsBuildingSelected = false;

        try
        {
            // A scenario without a site model id ends here with an empty list and no error shown.
            if (!scenario.ModelId.HasValue) return;

            var siteModel = _modelService.GetModel(scenario.ModelId.Value.ToString());

            // Keeps only elements whose type is building in any letter case and that carry at
            // least one proxy entry; the first entry's ModelId is taken as the solved model. An
            // element with no name and id X is listed as "Building X", and items are sorted by
            // name.
            var solvedBuildings = siteModel.Elements
                .Where(e => string.Equals(e.Type, "building", StringComparison.OrdinalIgnoreCase))
                .Where(e => e.Proxy?.ProxyInfo != null && e.Proxy.ProxyInfo.Count > 0)
                .Select(e => new SolvedBuildingItem
                {
                    BuildingId = e.Id,
                    Name = string.IsNullOrWhiteSpace(e.Name) ? $"Building {e.Id}" : e.Name,
                    SolvedModelId = e.Proxy.ProxyInfo.First().ModelId,
                })
                .OrderBy(x => x.Name)
                .ToList();

            // Items are added only after the whole query has run, so an exception during the fetch
            // or the mapping leaves the list empty.
            foreach (var b in solvedBuildings)
                Buildings.Add(b);

            Logger.Info($"BuildingView: found {Buildings.Count} solved building(s) in scenario '{scenario.Name}'");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error initializing building list");
            MessageBox.Show("Error fetching building list:\n\n" + ex.Message);
        }
    }

    /// <summary>
    /// Checks run in a fixed order: a missing site model id is reported before a missing selection.
    /// Both models are fetched again at click time rather than reused from InitBuilding.
    /// </summary>
    private void GenerateDirectShapes(object parameter)
    {
        if (SelectedScenario == null || !SelectedScenario.ModelId.HasValue)
        {
            MessageBox.Show("Scenario is missing a SITE model.");
            return;
        }

        if (SelectedBuilding == null)
        {
            MessageBox.Show("Please select a building first.");
            return;
        }

        try
        {
            var siteModel     = _modelService.GetModel(SelectedScenario.ModelId.Value.ToString());
            var buildingModel = _modelService.GetModel(SelectedBuilding.SolvedModelId.ToString());

            // The event is tracked only after loading returns without an exception, and the window
            // closes only after both succeed.
            _mainVm.LoadCubsToRevit(buildingModel, siteModel);

            _scenarioEventService.TrackScenarioLoaded(
                SelectedProject!,
                SelectedScenario,
                SelectedBuilding.SolvedModelId,
                "direct-shapes",
                "building",
                new Dictionary<string, object>
                {
                    ["trigger"]      = "BuildingView.GenerateDirectShapes",
                    ["siteModelId"]  = SelectedScenario.ModelId.Value.ToString(),
                    ["buildingId"]   = SelectedBuilding.BuildingId.ToString(),
                    ["buildingName"] = SelectedBuilding.Name ?? string.Empty,
                }
            );

            _mainVm.CloseWindow();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error generating direct shapes for building");
            MessageBox.Show("Error generating building:\n\n" + ex.Message);
        }
    }

    /// <summary>
    /// Same flow as GenerateDirectShapes, but loads through LoadCubsToRevitFamily for one
    /// discipline. The lowercased discipline name feeds the tracked label and trigger: Structural
    /// gives "native-elements-structural" and the trigger "BuildingView.GenerateStructural".
    /// </summary>
    private void GenerateDiscipline(GenerationDiscipline discipline)
    {
        if (SelectedScenario == null || !SelectedScenario.ModelId.HasValue)
        {
            MessageBox.Show("Scenario is missing a SITE model.");
            return;
        }

        if (SelectedBuilding == null)
        {
            MessageBox.Show("Please select a building first.");
            return;
        }

        try
        {
            var siteModel     = _modelService.GetModel(SelectedScenario.ModelId.Value.ToString());
            var buildingModel = _modelService.GetModel(SelectedBuilding.SolvedModelId.ToString());

            Logger.Info($"[DisciplineGeneration] Building generation requested. discipline={discipline}, building={SelectedBuilding.Name}, solvedModelId={SelectedBuilding.SolvedModelId}");
            _mainVm.LoadCubsToRevitFamily(buildingModel, siteModel, discipline);

            _scenarioEventService.TrackScenarioLoaded(
                SelectedProject!,
                SelectedScenario,
                SelectedBuilding.SolvedModelId,
                $"native-elements-{discipline.ToString().ToLowerInvariant()}",
                "building",
                new Dictionary<string, object>
                {
                    ["trigger"]      = $"BuildingView.Generate{discipline}",
                    ["discipline"]   = discipline.ToString().ToLowerInvariant(),
                    ["siteModelId"]  = SelectedScenario.ModelId.Value.ToString(),
                    ["buildingId"]   = SelectedBuilding.BuildingId.ToString(),
                    ["buildingName"] = SelectedBuilding.Name ?? string.Empty,
                }
            );

            _mainVm.CloseWindow();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Error generating {discipline} elements for building");
            MessageBox.Show($"Error generating {discipline} elements for building:\n\n{ex.Message}");
        }
    }
}

/// <summary>
/// One row of the building list: BuildingId is the element id in the site model, and SolvedModelId
/// is the model fetched and loaded when a generate command runs.
/// </summary>
public class SolvedBuildingItem
{
    public Guid BuildingId { get; set; }
    public string? Name { get; set; }
    public Guid SolvedModelId { get; set; }
}
