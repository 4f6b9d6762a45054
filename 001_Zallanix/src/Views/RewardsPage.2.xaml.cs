using Zallanix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RewardsPage : ContentPage
    {
        public RewardsPage()
        {
            // Builds the XAML tree; ProfileButton stays null until this runs.
            InitializeComponent();
        }
    }
}
