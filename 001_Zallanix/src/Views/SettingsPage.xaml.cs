/*
 * Loads the XAML, then fills a SettingsViewModel from App.UserModel before it becomes the binding
 * context, so the controls read the saved values on their first binding.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Zallanix.ViewModels;
namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();

            // The switches start from the signed-in user's saved settings.
            var viewModel = new SettingsViewModel();
            viewModel.GetUserInfo(App.UserModel);
            BindingContext = viewModel;
        }
    }
}
