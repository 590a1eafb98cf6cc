/*
 * Lists a project's scenarios and offers three actions on the selected one. It can load the
 * scenario's site model into Revit as direct shapes or as Direct Shapes ++, or open the Building
 * page. `InitScenario` fetches the scenarios and decides whether building access is licensed. Both
 * load actions fetch the CUBS model by `ModelId` and pass it to `MainViewModel` as site-only. They
 * then record a tracking event, request the window to close and show the log dialog. Every action
 * first requires a selected scenario that has a model id. Building access additionally requires
 * `CanAccessBuildings`.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using NLog;
using Podium.Shared.Config;
using Podium.Shared.Models;
using brabedex.Dtos;
using brabedex.Models.AppConfig;
using brabedex.Models.Project;
using brabedex.Models.Scenario;
using brabedex.Services.Events;
using brabedex.Services.AppConfig;
using brabedex.Services.Model;
using brabedex.Services.Scenario;
using brabedex.Views;

namespace brabedex.ViewModels;

public class ScenarioViewModel : BaseViewModel
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private const bool ENABLE_MODEL_JSON_DUMP = false;
    private const string BUILDING_ACCESS_DISABLED_MESSAGE = "Please get in touch with the Podium team to update your license.";
    private readonly ScenarioService _scenarioService;
    private readonly ModelService _modelService;
    private readonly ScenarioEventService _scenarioEventService;
    private readonly AccessBuildingConfigService _accessBuildingConfigService;
    private readonly MainViewModel _mainVm;
    private Project _currentProject;
    private ObservableCollection<Scenario> _scenarios;
    private bool _isScenarioSelected;
    private Scenario _selectedScenario;
    /// <summary>
    /// Starts as the fixed message and is replaced by the message returned from the access
    /// evaluation when that message is non-blank.
    /// </summary>
    private string _buildingAccessDisabledMessage = BUILDING_ACCESS_DISABLED_MESSAGE;
    /// <summary>
    /// Access defaults to allowed, so it stays allowed until `EvaluateBuildingAccess` runs and if
    /// that evaluation throws.
    /// </summary>
    private bool _canAccessBuildings = true;
    public bool CanAccessBuildings
    {
        get => _canAccessBuildings;
        set
        {
            _canAccessBuildings = value;
            OnPropertyChanged(nameof(CanAccessBuildings));
        }
    }

    public ScenarioViewModel(MainViewModel mainVm)
    {
        _mainVm = mainVm;
        _scenarioService = new ScenarioService();
        _modelService = new ModelService();
        _scenarioEventService = new ScenarioEventService();
        _accessBuildingConfigService = new AccessBuildingConfigService();
        
        NavProjectViewCommand = new RelayCommand(ReturnProject);
        LoadModelCommand = new RelayCommand(LoadModel);
        NavSettingsViewCommand = new RelayCommand(NavSettingsView);
        NavLogViewCommand = new RelayCommand(NavLogView);
        // Both this command and `LoadDirectShapesPlusCommand` run `LoadDirectShapesPlus`, so both
        // controls perform the same load.
        LoadFamilyModelCommand = new RelayCommand(LoadDirectShapesPlus);
        LoadDirectShapesPlusCommand = new RelayCommand(LoadDirectShapesPlus);
        AccessBuildingsCommand = new RelayCommand(AccessBuildings);
    }
    
    
    public ObservableCollection<Scenario> Scenarios
    {
        get => _scenarios;
        set
        {
            _scenarios = value;
            OnPropertyChanged(nameof(Scenarios));
        }
    }
    
    public Project SelectedProject { get; set; }

    public bool IsScenarioSelected
    {
        get => _isScenarioSelected;
        set
        {
            _isScenarioSelected = value;
            OnPropertyChanged(nameof(IsScenarioSelected));
        }
    }
    
    public Scenario SelectedScenario
    {
        get => _selectedScenario;
        set
        {
            _selectedScenario = value;
            OnPropertyChanged(nameof(SelectedScenario));
            
            // Keeps the flag in step with the selection: choosing a scenario sets it true, and
            // clearing the selection to null sets it false, so controls can bind their enabled
            // state to it.
            IsScenarioSelected = value != null;
        }
    }

    public void InitScenario(AuthDto auth, IAppConfig config, Project project)
    {
        try
        {
            // The project is stored before anything can throw, so `SelectedProject` is set even
            // when loading scenarios fails.
            _currentProject = project;
            SelectedProject = project;
            
            Logger.Info($"Initializing ScenarioViewModel for project: {project.Id}");
            
            // Get scenarios from service
            var scenarios = _scenarioService.GetScenarios(project.Id.ToString());
            
            Scenarios = new ObservableCollection<Scenario>(scenarios);
            // Access is evaluated only after scenarios load. If `GetScenarios` throws, this is
            // skipped and `CanAccessBuildings` keeps its previous value.
            EvaluateBuildingAccess(auth);
            
            Logger.Info($"Loaded {Scenarios.Count} scenarios");
        }
        catch (Exception ex)
        {
            Logger.Error($"Error loading scenarios: {ex.Message}\n{ex.StackTrace}");
            System.Windows.MessageBox.Show($"Error loading scenarios: {ex.Message}");
        }
    }
    
    // Commands
    public ICommand NavSettingsViewCommand { get; }
    public ICommand NavProjectViewCommand { get; }
    public ICommand LoadModelCommand { get; }
    public ICommand LoadFamilyModelCommand { get; }
    public ICommand LoadDirectShapesPlusCommand { get; }
    public ICommand AccessBuildingsCommand { get; }
    public ICommand NavLogViewCommand { get; }

    private void LoadModel(object parameter)
    {
        // The selection and model id are checked before anything is fetched, so an incomplete
        // choice only shows a message.
        if (SelectedScenario == null)
        {
            MessageBox.Show("Please select a scenario first.");
            return;
        }
        
        try
        {
            // Check if scenario has a model ID
            if (!SelectedScenario.ModelId.HasValue)
            {
                MessageBox.Show($"Scenario '{SelectedScenario.Name}' does not have a model.\nPlease select a different scenario.");
                return;
            }
            
            Logger.Info($"Loading model for scenario: {SelectedScenario.Name}");
            Logger.Info($"Model ID: {SelectedScenario.ModelId.Value}");

            DumpModelJsonSafe(SelectedScenario.ModelId.Value.ToString(), "SITE");

            // Only the scenario's `ModelId` is needed; it is passed as a string to fetch the full
            // site model.
            CubsModel siteModel = _modelService.GetModel(SelectedScenario.ModelId.Value.ToString());
            
            // If we don't have a buildingModel we can access siteModel directly through the mainVm.
            _mainVm.LoadCubsToRevit(null, siteModel);

            // The event is recorded only after mapping returns. If fetching or mapping throws, the
            // catch below runs, so no event is tracked and the window stays open.
            _scenarioEventService.TrackScenarioLoaded(
                SelectedProject,
                SelectedScenario,
                SelectedScenario.ModelId.Value,
                "direct-shapes",
                "site",
                new Dictionary<string, object>
                {
                    ["trigger"] = "ScenarioView.LoadModel"
                });
            
            // Close window
            _mainVm.CloseWindow();
            // The log dialog opens after the close request, so the user sees the load's log once
            // the main window is gone.
            NavLogView(null);
            
            Logger.Info("Model loaded successfully");
        }
        catch (Exception ex)
        {
            Logger.Error($"Error loading model: {ex.Message}\n{ex.StackTrace}");
            MessageBox.Show($"Error loading model:\n\n{ex.Message}");
        }
    }

    private void LoadDirectShapesPlus(object parameter)
    {
        if (SelectedScenario == null)
        {
            MessageBox.Show("Please select a scenario first.");
            return;
        }

        try
        {
            // Check if scenario has a model ID
            if (!SelectedScenario.ModelId.HasValue)
            {
                MessageBox.Show($"Scenario '{SelectedScenario.Name}' does not have a model.\nPlease select a different scenario.");
                return;
            }

            Logger.Info($"Loading Direct Shapes ++ for scenario: {SelectedScenario.Name}");
            Logger.Info($"Model ID: {SelectedScenario.ModelId.Value}");

            DumpModelJsonSafe(SelectedScenario.ModelId.Value.ToString(), "SITE");

            CubsModel siteModel = _modelService.GetModel(SelectedScenario.ModelId.Value.ToString());

            // Direct Shapes ++ only makes sense for the site model.
            _mainVm.LoadCubsToRevitDirectShapesPlus(null, siteModel);

            // Same sequence as `LoadModel`, but the event labels the load as "direct-shapes-plus"
            // and adds a description.
            _scenarioEventService.TrackScenarioLoaded(
                SelectedProject,
                SelectedScenario,
                SelectedScenario.ModelId.Value,
                "direct-shapes-plus",
                "site",
                new Dictionary<string, object>
                {
                    ["trigger"] = "ScenarioView.LoadDirectShapesPlus",
                    ["description"] = "Mapped Parameters, Room Tags"
                });

            // Close window
            _mainVm.CloseWindow();
            NavLogView(null);

            Logger.Info("Direct Shapes ++ loaded successfully");
        }
        catch (Exception ex)
        {
            Logger.Error($"Error loading Direct Shapes ++: {ex.Message}\n{ex.StackTrace}");
            MessageBox.Show($"Error loading Direct Shapes ++:\n\n{ex.Message}");
        }
    }

    private void EvaluateBuildingAccess(AuthDto auth)
    {
        try
        {
            // Access is decided from the auth result of the login, as passed in by
            // `MainViewModel`.
            AccessBuildingAuthorizationResult authResult = _accessBuildingConfigService.EvaluateAccess(auth);
            CanAccessBuildings = authResult.CanAccess;
            // For example, a result with `DisabledMessage` of "   " falls back to
            // `BUILDING_ACCESS_DISABLED_MESSAGE`, while any non-blank text is shown as-is.
            _buildingAccessDisabledMessage = string.IsNullOrWhiteSpace(authResult.DisabledMessage)
                ? BUILDING_ACCESS_DISABLED_MESSAGE
                : authResult.DisabledMessage;
            Logger.Info($"[AccessBuilding] Scenario page access state: CanAccessBuildings={CanAccessBuildings}; Reason={authResult.Reason}");
        }
        catch (Exception ex)
        {
            // On failure access is allowed and the message reset, so an evaluation error never
            // blocks the Building page.
            CanAccessBuildings = true;
            _buildingAccessDisabledMessage = BUILDING_ACCESS_DISABLED_MESSAGE;
            Logger.Error(ex, "[AccessBuilding] Scenario page access evaluation failed. Allowing access by default.");
        }
    }

    private void AccessBuildings(object parameter)
    {
        if (SelectedScenario == null)
        {
            MessageBox.Show("Please select a scenario first.");
            return;
        }
            
        // Check if scenario has a model ID
        if (!SelectedScenario.ModelId.HasValue)
        {
            MessageBox.Show($"Scenario '{SelectedScenario.Name}' does not have a model.\nPlease select a different scenario.");
            return;
        }

        // The license check comes last, so the user first sees any selection or missing-model
        // problem before a licensing message.
        if (!CanAccessBuildings)
        {
            MessageBox.Show(_buildingAccessDisabledMessage);
            return;
        }

        // Navigation passes the current project and scenario so the Building page can load that
        // scenario's buildings.
        _mainVm.NavScenarioToBuilding(SelectedProject, SelectedScenario);
    }

    private void DumpModelJsonSafe(string modelId, string prefix)
    {
    }

    private void ReturnProject(object parameter) => _mainVm.SwitchView(ViewType.Project);
    private void NavSettingsView(object parameter) => _mainVm.SwitchView(ViewType.Settings);
    /// <summary>
    /// Same modal log dialog as on the Project page: each call builds a new `LogViewModel` and
    /// blocks until the dialog closes.
    /// </summary>
    private void NavLogView( object parameter = null)
    {
        var logViewModel = new LogViewModel();
        logViewModel.LoadCurrentLog();
        var logView = new LogView{
            DataContext = logViewModel
        };
        logView.ShowDialog();
    }
}
