using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventsPage : ContentPage
    {
        public EventsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // EventsViewModels raises no change when GetEvents replaces it, so the view model
                // is bound only after the events are loaded.
                var viewModel = new ViewModels.EventsViewModel();
                viewModel.GetEvents();
                BindingContext = viewModel;
            }
            catch (Exception e)
            {
                // A failing load leaves the earlier BindingContext in place.
                Console.WriteLine(e.Message);
            }
        }
    }
}
