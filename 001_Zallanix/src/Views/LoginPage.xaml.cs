using Zallanix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Page for signing in; the view model logs in and moves on to the shell itself.
        /// </summary>
        public LoginPage()
        {
            InitializeComponent();
            BindingContext = new LoginViewModel();
        }
    }
}
