namespace brabedex.ViewModels
{
    /// <summary>
    /// Login is the first member, so an unset ViewType means Login.
    /// </summary>
    public enum ViewType
    {
        Login,
        Project,
        Scenario,
        Building,
        Settings
    }

    // Interface for ViewModels that need to switch views
    public interface IViewSwitcher
    {
        void SwitchView(ViewType viewType);
    }
}
