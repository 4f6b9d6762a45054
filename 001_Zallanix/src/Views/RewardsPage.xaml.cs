/*
 * Shows a compiled-XAML page and, each time it appears, binds it to a newly built rewards view
 * model.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RewardsPage : ContentPage
    {
        public RewardsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                BindingContext = new ViewModels.RewardsViewModel();
            }
            catch (Exception e)
            {
                // If the view model constructor throws, only the message is logged and the page
                // keeps whatever binding context it had before.
                Console.WriteLine(e.Message);
                return;
            }
        }
    }
}
