using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Zallanix.ViewModels;
namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvitePage : ContentPage
    {
        public InvitePage()
        {
            InitializeComponent();
            // The view model sends the invite and goes back itself once it is sent.
            BindingContext = new InviteViewModel();
        }
    }
}
