/*
 * Shows photo posts as pins on a Google map, centred on the app's current location, and keeps
 * those pins in step with the view model. Pins are loaded in pages through HomeViewModel. A full
 * rebuild pages backwards from the newest post, and an update pages forwards from App.LastMapId.
 * App-wide flags choose which of the two runs when the page appears. Both loaders stop at
 * App.MapLocationsLimit pins and offset each pin by the configured scatter distance.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

using Zallanix.Models;
using Zallanix.Helpers;
using Zallanix.ViewModels;
using Distance = Xamarin.Forms.GoogleMaps.Distance;

namespace Zallanix.Views
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Assigned only in the constructor, after the map has been moved, so it stays null if that
        /// step throws.
        /// </summary>
        HomeViewModel HomeViewModel;

        public HomePage()
        {
            InitializeComponent();

            try
            {
                // App keeps the location as values that need converting, so a value that cannot be
                // parsed throws and lands in the catch below.
                Position homePosition = new Position(Convert.ToDouble(App.CurrentLatitude),
                                                     Convert.ToDouble(App.CurrentLongitude));
                PhotoMap.MoveToRegion(MapSpan.FromCenterAndRadius(homePosition, Distance.FromMiles(App.CurrentLocationDistance)), true);

                HomeViewModel = new HomeViewModel();
                BindingContext = HomeViewModel;
            }
            catch(Exception ex)
            {
               Console.WriteLine(ex.Message);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A rebuild takes precedence over an update. Only the rebuild flag is cleared here;
            // UpdateMap leaves App.UpdateMap set.
            if (App.RefreshMap)
            {
                RefreshMap();
                App.RefreshMap = false;
            }
            else if(App.UpdateMap)
            {
                await UpdateMap();
            }
        }

        async void RefreshMap()
        {
            PhotoMap.Pins.Clear();

            // Passing 0 as the cursor asks for the first page of posts.
            int beforeMapId = 0;
            var mapLocations = await HomeViewModel.GetMapPhotos(beforeMapId);
            if (mapLocations.Count > 0)
            {
                // The first item of the first page becomes the starting point for later UpdateMap
                // calls.
                App.LastMapId = mapLocations[0].MapId;
            }

            int mapLocationCount = 0;
            // mapLocationCount runs across all pages, so the limit caps the total number of pins
            // and not the pins per page.
            while (mapLocations.Count > 0 && mapLocationCount < App.MapLocationsLimit)
            {
                foreach (var location in mapLocations)
                {
                    var scatteredLocation = LocationHelper.GetScatteredLocation(location.Position.Longitude, 
                                                                                location.Position.Latitude, 
                                                                                App.SettingModel.MapScatterDistance.GetValueOrDefault());

                    var pin = new Pin
                    {
                        Position = new Position(scatteredLocation.Item1, scatteredLocation.Item2),
                        Label = (location.Description == null) ? "Running Well" : location.Description,
                        Icon = location.MapIcon,
                        Tag = location.MapId
                    };

                    PhotoMap.Pins.Add(pin);

                    mapLocationCount++;

                    // Breaking the inner loop lets the outer while condition end paging without
                    // another fetch.
                    if (mapLocationCount >= App.MapLocationsLimit)
                    {
                        break;
                    }
                }

                var lastMapLocation = mapLocations.LastOrDefault();
                // The last post of this page becomes the cursor for the next request; the loop
                // ends when a page comes back empty.
                beforeMapId = (lastMapLocation == null) ? 0 : lastMapLocation.MapId;

                mapLocations = await HomeViewModel.GetMapPhotos(beforeMapId);
            }
        }

        /// <summary>
        /// Adds posts newer than App.LastMapId. Pages come oldest first, so the cursor follows the
        /// last post of each page and a second call does not fetch the same posts again.
        /// </summary>
        public async Task UpdateMap()
        {
            var afterMapId = App.LastMapId;
            var mapLocations = await HomeViewModel.UpdateMapPhotos(afterMapId);

            int mapLocationCount = 0;
            while (mapLocations.Count > 0 && mapLocationCount < App.MapLocationsLimit)
            {
                foreach (var location in mapLocations)
                {
                    var scatteredLocation = LocationHelper.GetScatteredLocation(location.Position.Longitude,
                                                                                location.Position.Latitude,
                                                                                App.SettingModel.MapScatterDistance.GetValueOrDefault());

                    var pin = new Pin
                    {
                        Position = new Position(scatteredLocation.Item1, scatteredLocation.Item2),
                        Label = (location.Description == null) ? "Running Well" : location.Description,
                        Icon = location.MapIcon,
                        Tag = location.MapId
                    };

                    // New posts go to the front, so older pins collect at the end of the list,
                    // where the trim below removes them.
                    PhotoMap.Pins.Insert(0, pin);

                    mapLocationCount++;

                    if (mapLocationCount >= App.MapLocationsLimit)
                    {
                        break;
                    }
                }

                var lastMapLocation = mapLocations.LastOrDefault();
                afterMapId = (lastMapLocation == null) ? 0 : lastMapLocation.MapId;
                // The cursor is saved after every page, so posts already shown are not fetched
                // again if paging stops early.
                App.LastMapId = afterMapId;

                mapLocations = await HomeViewModel.UpdateMapPhotos(afterMapId);
            }

            // This removes pins from the end until the count equals the limit. For example, with a
            // limit of 50 and 53 pins, it removes indices 52, 51 and 50.
            for (int i = PhotoMap.Pins.Count; i > App.MapLocationsLimit; i--)
            {
                PhotoMap.Pins.RemoveAt(i - 1);
            }
        }

        async void OnPinClicked(object sender, PinClickedEventArgs e)
        {
            if (e.Pin != null)
            {
                // Both flags are cleared, so coming back from the detail page leaves the pins as
                // they are.
                App.RefreshMap = false;
                App.UpdateMap = false;
                await Shell.Current.GoToAsync($"PostDetailPage?mapId={e.Pin?.Tag}");
            }
        }

        async void OnUpdateMapClicked(object sender, EventArgs e)
        {
            await UpdateMap();

            // The map is re-centred after the update, using the same radius as the constructor.
            Position homePosition = new Position(Convert.ToDouble(App.CurrentLatitude),
                                                 Convert.ToDouble(App.CurrentLongitude));
            PhotoMap.MoveToRegion(MapSpan.FromCenterAndRadius(homePosition, Distance.FromMiles(App.CurrentLocationDistance)), true);
        }

        async void OnCameraChanged(object sender, CameraIdledEventArgs e)
        {
            var zoomLevel = PhotoMap.CameraPosition.Zoom;
            var map = (Map)sender;
            // When the zoom goes past App.ZoomLimit, the camera goes back to exactly that limit
            // and keeps its current target.
            if (zoomLevel > App.ZoomLimit)
            {
                Position targetPosition = new Position(map.CameraPosition.Target.Latitude,
                                                       map.CameraPosition.Target.Longitude);
                await map.AnimateCamera(CameraUpdateFactory.NewPositionZoom(targetPosition, App.ZoomLimit));
            }
        }
    }
}
