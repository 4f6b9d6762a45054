/*
 * Supplies the home map: GetMapPhotos and UpdateMapPhotos each call their own API endpoint with an
 * id and App.MapPageSize and turn every photo that has a thumbnail into a MapLocation pin. Both
 * return a new list and leave MapLocations untouched, so the caller decides how to merge the pins.
 * AddPhoto clears two App flags before opening the camera route.
 */
using Zallanix.Helpers;
using Zallanix.Models;
using VellaVex;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Zallanix.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        public ObservableCollection<MapLocation> MapLocations { get; set; }

        public Command ProfileCommand { get; }
        public Command AddPhotoCommand { get; }
        public HomeViewModel()
        {
            ProfileCommand = new Command(async () => await Shell.Current.GoToAsync("ProfilePage"));

            AddPhotoCommand = new Command(async () => await AddPhoto());

            MapLocations = new ObservableCollection<MapLocation>();
        }

        /// <summary>
        /// Both flags are cleared before navigation, so they are already false by the time
        /// CameraPage appears.
        /// </summary>
        public async Task AddPhoto()
        {
            App.RefreshMap = false;
            App.UpdateMap = false;
            await Shell.Current.GoToAsync("CameraPage");
        }

        public async Task<List<MapLocation>> GetMapPhotos(int Id)
        {
            var mapLocations = new List<MapLocation>();
            var net = Connectivity.NetworkAccess;
            if ((net == NetworkAccess.Internet || net == NetworkAccess.Local) && !App.SimulateDisconnected)
            {
                using (var client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                {
                    // GetStringAsync throws on a non-success status, so here a failed request
                    // reaches the caller as an exception, while offline simply returns the empty
                    // list.
                    var returnString = await client.GetStringAsync($"{App.BaseApiUrl}GetMapPhotos?Id={Id}&PageSize={App.MapPageSize}");
                    var photos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PhotoModel>>(returnString);

                    foreach (var p in photos)
                    {
                        if(p.ThumbnailPhoto !=null && p.ThumbnailPhoto.Length > 0)
                        {
                            var bitmapDescriptor = BitmapDescriptorFactory.FromStream(new MemoryStream(p.ThumbnailPhoto));
                            // Missing coordinates become zero through GetValueOrDefault, so a
                            // photo with no latitude or longitude is pinned at 0, 0; the thumbnail
                            // bytes become the pin icon.
                            mapLocations.Add(new MapLocation(p.Id, p.Address, p.Description, new Position(Convert.ToDouble(p.Latitude.GetValueOrDefault()), Convert.ToDouble(p.Longitude.GetValueOrDefault())), bitmapDescriptor));
                        }
                    }
                }
            }
            return mapLocations;
        }


        public async Task<List<MapLocation>> UpdateMapPhotos(int Id)
        {
            var mapLocations = new List<MapLocation>();
            var net = Connectivity.NetworkAccess;
            if ((net == NetworkAccess.Internet || net == NetworkAccess.Local) && !App.SimulateDisconnected)
            {
                using (var client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                {
                    // Same mapping as GetMapPhotos; only the endpoint name differs.
                    var returnString = await client.GetStringAsync($"{App.BaseApiUrl}UpdateMapPhotos?Id={Id}&PageSize={App.MapPageSize}");
                    var photos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PhotoModel>>(returnString);
                    foreach (var p in photos)
                    {
                        // As in GetMapPhotos, photos without a thumbnail are skipped.
                        if (p.ThumbnailPhoto != null && p.ThumbnailPhoto.Length > 0)
                        {
                            var bitmapDescriptor = BitmapDescriptorFactory.FromStream(new MemoryStream(p.ThumbnailPhoto));
                            mapLocations.Add(new MapLocation(p.Id, p.Address, p.Description, new Position(Convert.ToDouble(p.Latitude.GetValueOrDefault()), Convert.ToDouble(p.Longitude.GetValueOrDefault())), bitmapDescriptor));
                        }
                    }
                }
            }
            return mapLocations;
        }


    }
}
