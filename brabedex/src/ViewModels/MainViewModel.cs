/*
 * Drives the add-in's single-window navigation and hands downloaded CUBS models to Revit. It
 * builds one view model per page and gives each a reference back to this object, which they call
 * to move between pages. Each move swaps `CurrentView` for a freshly built control bound to that
 * page's view model. The session starts at Login; `InitialLogin` stores the auth result and config
 * that the Project, Scenario and Building pages then receive. The load methods read the mapping
 * from `SettingsVm` and pass models to a `MapperService` built from the Revit `UIDocument`.
 * `CloseWindow` raises `OnRequestClose` for whatever hosts the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Podium.Shared.Config;
using Podium.Shared.Models;
using brabedex.Dtos;
using brabedex.Models.Project;
using brabedex.Models.Scenario;
using brabedex.Services.Mapper;
using brabedex.Utils;
using brabedex.Views;

namespace brabedex.ViewModels;

public class MainViewModel : BaseViewModel, IViewSwitcher
{
    public ScenarioViewModel ScenarioVm { get; set; }
    public BuildingViewModel BuildingVm { get; set; }
    public ProjectViewModel ProjectVm { get; set; }
    public LoginViewModel LoginVm { get; set; }
    public SettingsViewModel SettingsVm { get; set; }
    public UserControl CurrentView { 
        get => _currentView; 
        set
        {
            _currentView = value;
            // Raising the change lets the bound content region replace the displayed page with the
            // new control.
            OnPropertyChanged(nameof(CurrentView));
        }
    }
    private readonly MapperService _mapperService;
    public Document RvtDocument;
    private UserControl _currentView;
    /// <summary>
    /// Type of the control that was on screen before the latest `SwitchView`; it is null until a
    /// second switch happens, and `NavPreviousView` reads it.
    /// </summary>
    private Type  PreviousView { get; set; }

    public void SwitchView(ViewType viewType)
    {
        // This is recorded before the new view is assigned, so it always holds the view being
        // left.
        PreviousView = CurrentView?.GetType();

        // A new control is built on every switch, but its `DataContext` is the long-lived page
        // view model, so page state such as loaded lists survives navigation.
        CurrentView = viewType switch
        {
            ViewType.Login    => new LoginView    { DataContext = LoginVm },
            ViewType.Project  => new ProjectView  { DataContext = ProjectVm },
            ViewType.Scenario => new ScenarioView { DataContext = ScenarioVm },
            ViewType.Building => new BuildingView { DataContext = BuildingVm },
            ViewType.Settings => new SettingsView { DataContext = SettingsVm },
            _ => throw new ArgumentOutOfRangeException()
        };
    }
    public AuthDto Auth { get; set; }
    private IAppConfig _config;
    public IAppConfig AppConfig => _config;
    
    public ICommand OpenUrlCommand { get; }
    public string AddInVersion => AddInVersionProvider.GetDisplayVersion();

    public MainViewModel(UIDocument uidoc)
    {
        RvtDocument = uidoc.Document;
        _mapperService = new MapperService(uidoc);
        // The page view models must exist before `SwitchView(ViewType.Login)` below, otherwise
        // `LoginView` would get a null `DataContext`.
        LoginVm = new LoginViewModel(this);
        ProjectVm = new ProjectViewModel(this);
        ScenarioVm = new ScenarioViewModel(this);
        BuildingVm = new BuildingViewModel(this);
        SettingsVm = new SettingsViewModel(this);
        OpenUrlCommand = new RelayCommand(OpenUrl);
        SwitchView(ViewType.Login);
    }

    // When the login is triggered, set the main view to show Project details. 
    public void InitialLogin(AuthDto authResult)
    {
        SwitchView(ViewType.Project);
        // `Auth` and `_config` are kept here because later navigations forward them to the
        // Scenario and Building pages; `ProjectVm.Init` is called only after both are set.
        Auth = authResult;
        _config = LoginVm.GetConfig();
        ProjectVm.Init(Auth, AppConfig);
    }

    public void NavProjectToScenario(Project project)
    {
        SwitchView(ViewType.Scenario);
        ScenarioVm.InitScenario(Auth, AppConfig, project);
    }

    public void NavScenarioToBuilding(Project project, Scenario scenario)
    {
        SwitchView(ViewType.Building);
        BuildingVm.InitBuilding(Auth, AppConfig, project, scenario);
    }

    public void LoadCubsToRevit(CubsModel buildingModel, CubsModel siteModel)
    {
        var mapping = SettingsVm.GetMappingDictionary();
        // If buildingModel for some reason is null then load site only.
        if (buildingModel == null)
        {
            if (siteModel != null)
            {
                // With no building model, the site model is passed both as the model to map and as
                // the site argument. When both are null nothing is loaded. When a building model
                // exists, a null `siteModel` is passed on unchanged.
                _mapperService.MapCubsToRevit(siteModel, mapping, siteModel);
            }
        }
        else
        {
            _mapperService.MapCubsToRevit(buildingModel, mapping, siteModel);
        }
    }

    public void LoadCubsToRevitDirectShapesPlus(CubsModel? buildingModel, CubsModel? siteModel)
    {
        var mapping = SettingsVm.GetMappingDictionary();
        // If buildingModel for some reason is null then load site only.
        if (buildingModel == null)
        {
            if (siteModel != null)
            {
                _mapperService.MapCubsToRevitDirectShapesPlus(siteModel, mapping, siteModel);
            }
        }
        else
        {
            _mapperService.MapCubsToRevitDirectShapesPlus(buildingModel, mapping, siteModel);
        }
    }

    public void LoadCubsToRevitFamily(CubsModel buildingModel, CubsModel siteModel)
    {
        // Without a discipline argument, every discipline is generated.
        LoadCubsToRevitFamily(buildingModel, siteModel, GenerationDiscipline.All);
    }

    public void LoadCubsToRevitFamily(CubsModel buildingModel, CubsModel siteModel, GenerationDiscipline discipline)
    {
        var mapping = SettingsVm.GetMappingDictionary();
        if (buildingModel == null)
        {
            if (siteModel != null)
            {
                _mapperService.MapCubsToRevitFamily(siteModel, mapping, siteModel, true, true, discipline);
            }
        }
        else
        {
            _mapperService.MapCubsToRevitFamily(buildingModel, mapping, siteModel, true, true, discipline);
        }
    }

    public void NavPreviousView()
    {
        // For example, Scenario → Settings stores `ScenarioView`, so going back returns to
        // Scenario. That switch then stores `SettingsView`, so a second call matches no case and
        // does nothing. Any other previous view, or none, is ignored.
        switch (PreviousView?.Name)
        {
            case (nameof(ProjectView)):
                SwitchView(ViewType.Project);
                break;
            case (nameof(ScenarioView)):
                SwitchView(ViewType.Scenario);
                break;
        }
    }
    
    // Event to signal the window should close
    public event EventHandler OnRequestClose;
    
    public void CloseWindow()
    {
        // If nothing has subscribed, the null-conditional call makes this a no-op.
        OnRequestClose?.Invoke(this, EventArgs.Empty);
    }
    
    private void OpenUrl(object parameter)
    {
        // Only a non-empty string parameter is opened; anything else, including null, is silently
        // ignored.
        if (parameter is not string url || string.IsNullOrEmpty(url))
        {
            return;
        }

        try
        {
            // `UseShellExecute = true` lets the operating system open the URL with its default
            // handler instead of treating it as an executable path.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            // Failures are shown to the user and not rethrown, so a bad link cannot crash the
            // command.
            System.Windows.MessageBox.Show($"Error opening URL: {ex.Message}");
        }
    }
}
