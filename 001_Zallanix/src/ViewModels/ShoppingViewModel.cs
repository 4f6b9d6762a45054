/*
 * Backs a shopping screen. Three commands open category URLs from App.SettingModel in the system
 * browser, and two navigate to the profile and camera routes through Shell. The constructor
 * chooses one advertisement from App.AdvertisementModels and exposes its image and link as
 * bindable properties. AdClickedCommand then reads that link back from the view model passed as
 * the command parameter, so App's advertisement and setting models must be loaded before this view
 * model is built.
 */
using Zallanix.Helpers;
using System;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Zallanix.ViewModels
{
    public class ShoppingViewModel : BaseViewModel
    {
        private ImageSource adImage;
        private string adUrl;

        public ImageSource AdImage
        {
            get => adImage;
            set
            {
                // ImageSource is compared by reference, so any newly created source counts as a
                // change and raises PropertyChanged.
                if (adImage == value)
                    return;
                adImage = value;
                OnPropertyChanged(nameof(AdImage));
            }
        }
        public string AdUrl
        {
            get => adUrl;
            set
            {
                if (adUrl == value)
                    return;

                adUrl = value;
                OnPropertyChanged(nameof(AdUrl));
            }
        }

        public Command ProfileCommand { get; }
        public Command AddPhotoCommand { get; }
        public Command ShoesCommand { get; }
        public Command GearCommand { get; }
        public Command AccessoriesCommand { get; }
        public Command AdClickedCommand { get; }

        public ShoppingViewModel()
        {
            ProfileCommand = new Command(async () => await Shell.Current.GoToAsync("ProfilePage"));
            AddPhotoCommand = new Command(async () => await Shell.Current.GoToAsync("CameraPage"));
            ShoesCommand = new Command(OnShoesClicked);
            GearCommand = new Command(OnGearClicked);
            AccessoriesCommand = new Command(OnAccessoriesClicked);
            AdClickedCommand = new Command(OnAdClicked);

            // The match ignores case, so "ShoppingAd" or "SHOPPINGAD" would also be picked. Only
            // the first match is used, and when none matches, AdImage and AdUrl stay null.
            var ad = App.AdvertisementModels.Where(x => x.Location.ToLower() == "shoppingad").FirstOrDefault();
            if(ad != null)
            {
                // The factory builds a new MemoryStream over the ad's bytes on every call, so the
                // image can be reloaded without reading a stream that an earlier load already
                // consumed.
                AdImage = ImageSource.FromStream(() => { return new MemoryStream(ad.Image); });
                AdUrl = ad.Url;
            }
        }

        /// <summary>
        /// Shopping shoes - open url
        /// </summary>
        /// <param name="obj"></param>
        private async void OnShoesClicked(object obj)
        {
            try
            {
                // The category handlers differ only in which App.SettingModel URL they open; all
                // three report any opening error with the same alert.
                await Browser.OpenAsync(App.SettingModel.ShoppingShoesUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Browser", "An error occurred opening browser.", "ok");
            }
        }

        /// <summary>
        /// Shopping Gear - open url
        /// </summary>
        /// <param name="obj"></param>
        private async void OnGearClicked(object obj)
        {
            try
            {
                await Browser.OpenAsync(App.SettingModel.ShoppingGearUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Browser", "An error occurred opening browser.", "ok");
            }
        }

        /// <summary>
        /// Shopping Accessory - open url
        /// </summary>
        /// <param name="obj"></param>
        private async void OnAccessoriesClicked(object obj)
        {
            try
            {
                await Browser.OpenAsync(App.SettingModel.ShoppingAccessoriesUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Browser", "An error occurred opening browser.", "ok");
            }
        }

        /// <summary>
        /// Advertisement clicked
        /// </summary>
        /// <param name="obj"></param>
        private async void OnAdClicked(object obj)
        {
            // A null parameter does nothing. Any non-null parameter must be a ShoppingViewModel,
            // because the cast sits outside the try and only the browser call is guarded.
            if (obj != null)
            {
                var shoppingViewModel = (ShoppingViewModel)obj;

                try
                {
                    // The URL comes from the parameter object rather than from this instance, so
                    // the view must pass the view model holding the chosen advertisement.
                    await Browser.OpenAsync(shoppingViewModel.AdUrl, BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception)
                {
                    await Application.Current.MainPage.DisplayAlert("Browser", "An error occurred opening browser.", "ok");
                }
            }
        }
    }
}
