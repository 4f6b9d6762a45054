using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zallanix.ViewModels;

namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        public ProfilePage()
        {
            InitializeComponent();

            // Bindings get an empty view model until OnAppearing loads one.
            BindingContext = new ProfileViewModel();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            IsBusy = true;

            // A new view model on every appearance, so a profile saved on UpdateProfilePage and
            // newly posted photos show on return.
            var viewModel = new ProfileViewModel();

            viewModel.GetUserInfo(App.UserModel);
            await viewModel.GetUserPhotos(App.UserIdentifier);

            // The new view model is bound only after the photos finish loading, so the grid
            // fills in one step.
            BindingContext = viewModel;
            IsBusy = false;
        }
    }
}
