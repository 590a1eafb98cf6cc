/*
 * Loads the user's projects into a bindable list and turns a selection into navigation to the
 * Scenario page through `MainViewModel`. `Init` runs after login and fetches the list. Its errors
 * are logged and shown, not thrown. The settings and log commands either switch the page or open a
 * separate modal log window.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using NLog;
using Podium.Shared.Config;
using Podium.Shared.Models;
using brabedex.Models.Project;
using brabedex.Services.Project;
using brabedex.Views;

namespace brabedex.ViewModels;

public class ProjectViewModel : BaseViewModel
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly ProjectService _projectService;
    private readonly MainViewModel _mainVm;
    private ObservableCollection<Project> _projects;
    private Project _selectedProject;

    public ProjectViewModel(MainViewModel mainVm)
    {
        _mainVm = mainVm;
        _projectService = new ProjectService();
        OpenProjectCommand = new RelayCommand(OpenProject);
        NavSettingsViewCommand = new RelayCommand(NavSettingsView);
        NavLogViewCommand = new RelayCommand(NavLogView);
    }
    
    public ObservableCollection<Project> Projects
    {
        get => _projects;
        set
        {
            _projects = value;
            OnPropertyChanged(nameof(Projects));
        }
    }
    
    public Project SelectedProject
    {
        get => _selectedProject;
        set
        {
            _selectedProject = value;
            OnPropertyChanged(nameof(SelectedProject));
        }
    }

    public void Init(AuthDto auth,  IAppConfig config)
    {
        try
        {
            Logger.Info("Initializing ProjectViewModel");
            var projects = _projectService.GetProjects();
            // Sorting descending on `Updated` puts the most recently updated project first. The
            // whole collection is replaced, so bindings update through the `Projects` change
            // notification.
            var orderedProjects = projects.OrderByDescending(x => x.Updated);
            Projects = new ObservableCollection<Project>(orderedProjects);
            Logger.Info($"Loaded {Projects.Count} projects");
        }
        catch (Exception ex)
        {
            // On failure `Projects` keeps whatever it held before, which is null on a first load.
            Logger.Error($"Error loading projects: {ex.Message}\n{ex.StackTrace}");
            System.Windows.MessageBox.Show($"Error loading projects: {ex.Message}");
        }
    }
    
    public ICommand OpenProjectCommand { get; }
    public ICommand NavSettingsViewCommand { get; }
    public ICommand NavLogViewCommand { get; }
    
    private void OpenProject(object parameter)
    {
        // Without a selection the command does nothing, so the user stays on the project list.
        if (SelectedProject != null)
        {
            _mainVm.NavProjectToScenario(SelectedProject);
        }
    }

    private void NavSettingsView(object parameter)
    {
        _mainVm.SwitchView(ViewType.Settings);
    }
    
    private void NavLogView( object parameter = null)
    {
        var logViewModel = new LogViewModel();
        logViewModel.LoadCurrentLog();
        var logView = new LogView{
            DataContext = logViewModel
        };
        // `ShowDialog` blocks until the log window is closed, and each call builds a fresh
        // `LogViewModel` holding the current log.
        logView.ShowDialog();
    }
}
