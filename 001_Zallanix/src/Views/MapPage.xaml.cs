/*
 * Shows a Google map with one pin for the photo whose id arrives as the mapId query value. The
 * constructor centres the camera on the app's stored coordinates. OnAppearing loads the photo's
 * thumbnail and position through MapViewModel and places the pin at a scattered spot near that
 * position. The camera handler keeps zoom at or below App.ZoomLimit. Tapping the pin clears the
 * app's map update flags and navigates to the detail page with the pin's tag.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Zallanix.Helpers;
using Zallanix.Models;
using Zallanix.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(MapId), "mapId")]
    public partial class MapPage : ContentPage
    {
        public string MapId
        {
            get
            {
                return mapId;
            }
            set
            {
                // Shell hands query values over escaped, so they are decoded here, and a null
                // value becomes empty so that MapId is never null.
                mapId = Uri.UnescapeDataString(value ?? String.Empty);
                OnPropertyChanged(nameof(MapId));
            }
        }
        string mapId;

        public MapPage()
        {
            InitializeComponent();
            
            var setLocation = new Position(Convert.ToDouble(App.Latitude), Convert.ToDouble(App.Longitude));
            // This opening 250-mile view is shown before any pin exists and is not moved to the
            // pin later.
            PhotoMap.MoveToRegion(MapSpan.FromCenterAndRadius(setLocation, Distance.FromMiles(250)), true);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // The pin is placed once; a return to the page keeps it rather than adding another at
            // a new scattered spot.
            if (PhotoMap.Pins.Count > 0)
                return;

            var mapViewModel = new MapViewModel();
            // A missing or non-numeric MapId leaves mapId at 0, which is still passed to the view
            // model.
            int.TryParse(MapId, out var mapId);
            await mapViewModel.GetRoundedThumbnailPhoto(mapId);

            BitmapDescriptor mapIcon = BitmapDescriptorFactory.FromStream(new MemoryStream(mapViewModel.ThumbnailPhoto));
            var location = new MapLocation(mapViewModel.Id, 
                                           mapViewModel.Location, 
                                           mapViewModel.Description, 
                                           new Position(Convert.ToDouble(mapViewModel.Latitude.GetValueOrDefault()), Convert.ToDouble(mapViewModel.Longitude.GetValueOrDefault())),
                                           mapIcon);
            // Longitude goes in first here, while the result is read back as Item1 latitude and
            // Item2 longitude; a null scatter setting becomes 0.
            var photoLocation = LocationHelper.GetScatteredLocation(location.Position.Longitude, location.Position.Latitude, App.SettingModel.MapScatterDistance.GetValueOrDefault());
            // The Tag holds the id that OnPinClicked passes on, and a blank description gets the
            // fixed label.
            PhotoMap.Pins.Add(new Pin
            {
                Position = new Position(photoLocation.Item1, photoLocation.Item2),
                Label = string.IsNullOrWhiteSpace(location.Description) == true ? "ZallaNix" : location.Description,
                Icon = location.MapIcon,
                Tag = location.MapId
            });
        }


        async void OnCameraChanged(object sender, CameraIdledEventArgs e)
        {
            var zoom = PhotoMap.CameraPosition.Zoom;
            var map = (Map)sender;
            // With a limit of 15, zooming to 17 animates back to 15 at the same target, while 15
            // or less is left alone.
            if (zoom > App.ZoomLimit)
            {
                var targetPosition = new Position(map.CameraPosition.Target.Latitude, map.CameraPosition.Target.Longitude);
                await map.AnimateCamera(CameraUpdateFactory.NewPositionZoom(targetPosition, App.ZoomLimit));
            }
        }

        async void OnPinClicked(object sender, PinClickedEventArgs e)
        {
            if (e.Pin != null)
            {
                // Stop location from updating from GPS, as it would revert this page back to current GPS location
                App.RefreshMap = false;
                App.UpdateMap = false;
                await Shell.Current.GoToAsync("PostDetailPage?mapId=" + e.Pin?.Tag);
            }
        }

    }
}
