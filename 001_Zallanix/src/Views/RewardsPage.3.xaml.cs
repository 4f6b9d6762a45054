using System;
using Zallanix.Services;
using VellaVex;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RewardsPage : ContentPage
    {

        public RewardsPage()
        {
            // Must run first so ProfileButton exists before its Source is set.
            InitializeComponent();
            var img = preferences.getImageUrl();
            // A null, empty or blank stored URL falls back to the bundled avatar; a non-empty but
            // malformed value makes new Uri throw here.
            ProfileButton.Source = string.IsNullOrWhiteSpace(img) ? "avatartemp.jpg" : new UriImageSource { Uri = new Uri(img) };
        }
    }
}
