using System.Windows;
using brabedex.ViewModels;

namespace brabedex.Views
{
    /// <summary>
    /// The Podium window: shows the view model's CurrentView and closes when it asks to.
    /// </summary>
    public partial class MainView : Window
    {
        public MainView(MainViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.OnRequestClose += (sender, args) => Close();
        }
    }
}
