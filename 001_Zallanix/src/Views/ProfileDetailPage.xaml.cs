/*
 * Loads a user's profile for display. The "userId" query parameter sets UserId, and each time the
 * page appears it parses that id, fills a new view model with the user's info and photos, then
 * binds it. An empty view model is bound at construction.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zallanix.ViewModels;

namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(UserId), "userId")]
    public partial class ProfileDetailPage : ContentPage
    {
        private String userId;
        public string UserId
        {
            get => userId;
            set
            {
                userId = value;
                this.OnPropertyChanged(nameof(UserId));
            }
        }

        public ProfileDetailPage()
        {
            InitializeComponent();

            BindingContext = new ProfileDetailViewModel();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            int parsedUserId;
            // If parsing fails, parsedUserId stays 0. Null, empty or non-numeric ids, such as
            // "abc", therefore skip loading below.
            Int32.TryParse(UserId, out parsedUserId);

            if(parsedUserId != 0)
            {
                IsBusy = true;

                var viewModel = new ProfileDetailViewModel();

                viewModel.GetUserInfo(parsedUserId);
                await viewModel.GetUserPhotos(parsedUserId);

                // The page is rebound only after the photos have loaded, replacing the empty view
                // model.
                BindingContext = viewModel;
                IsBusy = false;
            }
        }
    }
}
