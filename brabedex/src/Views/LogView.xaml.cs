using System.Windows;

namespace brabedex.Views
{
    /// <summary>
    /// The log viewer: a grid over LogViewModel.Data. Its callers set the DataContext.
    /// </summary>
    public partial class LogView : Window
    {
        public LogView()
        {
            InitializeComponent();
        }
    }
}
