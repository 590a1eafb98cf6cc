using System.Windows;
using System.Windows.Controls;
using brabedex.ViewModels;

namespace brabedex.Views
{
    /// <summary>
    /// Sign-in page. A PasswordBox can't be bound, so it is filled from the view model's Password
    /// (the remembered one) and handed to LoginCommand as its parameter.
    /// </summary>
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is LoginViewModel vm)
                PasswordBox.Password = vm.Password ?? string.Empty;
        }
    }
}
