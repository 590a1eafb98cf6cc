using System.Windows.Controls;

namespace brabedex.Views
{
    public partial class BuildingView : UserControl
    {
        public BuildingView()
        {
            InitializeComponent();
        }
    }
}
