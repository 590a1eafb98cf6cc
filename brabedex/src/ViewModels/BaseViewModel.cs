using System.ComponentModel;

namespace brabedex.ViewModels
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the name it is given.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
