using System.Windows.Controls;

namespace brabedex.Views
{
    public partial class ScenarioView : UserControl
    {
        public ScenarioView()
        {
            InitializeComponent();
        }
    }
}
