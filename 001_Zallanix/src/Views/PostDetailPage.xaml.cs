/*
 * Shows a post's detail: the route's mapId query value is decoded into MapId, and each time the
 * page appears it parses that id, has a new PostDetailViewModel load the photo, then binds the
 * page to it.
 */
using System;
using Zallanix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VellaVex;

namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(MapId), "mapId")]
    public partial class PostDetailPage : ContentPage
    {
        string mapId;
        public string MapId
        {
            get => mapId;
            set
            {
                // Null becomes an empty string, and percent-escapes are decoded, so "a%20b" is
                // stored as "a b".
                mapId = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged(nameof(MapId));
            }
        }


        public PostDetailPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                var viewModel = new PostDetailViewModel();

                // A missing or non-numeric mapId leaves photoId at 0, so GetPhoto is still called
                // with 0.
                int.TryParse(MapId, out var photoId);

               
                await viewModel.GetPhoto(photoId);

                // Binding is set only after GetPhoto finishes, so if it throws, the earlier
                // BindingContext stays.
                BindingContext = viewModel;

            }
            catch (Exception ex)
            {
                // Errors are only printed, because an exception escaping this async void method
                // would not reach the caller.
                Console.WriteLine(ex.Message);
            }

        }

    }
}
