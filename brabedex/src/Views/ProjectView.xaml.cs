using System.Windows.Controls;

namespace brabedex.Views
{
    public partial class ProjectView : UserControl
    {
        public ProjectView()
        {
            InitializeComponent();
        }
    }
}
