using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Zallanix.ViewModels;
namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateProfilePage : ContentPage
    {
        public UpdateProfilePage()
        {
            InitializeComponent();
            // The view model reads App.UserModel and the profile photo when it is built.
            BindingContext = new UpdateProfileViewModel();
        }
    }
}
