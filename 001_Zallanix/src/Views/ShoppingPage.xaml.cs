/*
 * Builds the XAML-defined page and binds it to a newly created ShoppingViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Zallanix.ViewModels;
namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShoppingPage : ContentPage
    {
        public ShoppingPage()
        {
            InitializeComponent();
            // Each page instance gets its own view model for its XAML bindings.
            BindingContext = new ShoppingViewModel();
        }
    }
}
