/*
 * Xamarin.Forms page that loads its compiled XAML layout, then binds it to a new
 * ResetPasswordViewModel.
 */
using Zallanix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ResetPasswordPage : ContentPage
	{
		public ResetPasswordPage ()
		{
			InitializeComponent ();
			// Each page instance gets its own view model.
			BindingContext = new ResetPasswordViewModel();
		}
	}
}
