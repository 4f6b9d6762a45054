/*
 * Backs a settings screen: it holds six privacy flags plus version and build text for binding, and
 * exposes save, logout and two legal-link commands. GetUserInfo loads the flags from a UserModel,
 * and the constructor never sets them, so they stay false until it is called. SaveCommand packs
 * the current flags into a new UserModel, posts it as JSON, and on success stores the server's
 * reply in App.UserModel. Logout clears the stored identity and replaces the main page. The legal
 * links read their URLs from App.SettingModel, so that must be loaded first.
 */
using Zallanix.Helpers;
using VellaVex;
using System;
using System.Net.Http;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Zallanix.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the bound toggles; GetUserInfo writes them through the properties,
        /// and OnSaveClicked reads them back.
        /// </summary>
        private bool allowFriending;
        private bool allowPhotoLocationTracking;
        private bool allowProfilePhotoSharing;
        private bool allowAllPhotoSharing;
        private bool delayPhotoPosting;
        private bool allowUseOfProfileAddress;
        private string versionNumber;
        private string buildNumber;

        /// <summary>
        /// Every setter here returns early on an unchanged value, so PropertyChanged fires only on
        /// a real change and a two-way binding echoing the same value raises nothing.
        /// </summary>
        public string VersionNumber
        {
            get => versionNumber;
            set
            {
                if (versionNumber == value)
                    return;
                versionNumber = value;
                OnPropertyChanged(nameof(VersionNumber));
            }
        }

        public string BuildNumber
        {
            get => buildNumber;
            set
            {
                if (buildNumber == value)
                    return;
                buildNumber = value;
                OnPropertyChanged(nameof(BuildNumber));
            }
        }

        public bool AllowUseOfProfileAddress
        {
            get => allowUseOfProfileAddress;
            set
            {
                if (allowUseOfProfileAddress == value)
                    return;

                allowUseOfProfileAddress = value;
                OnPropertyChanged(nameof(AllowUseOfProfileAddress));
            }
        }

        public bool DelayPhotoPosting
        {
            get => delayPhotoPosting;
            set
            {
                if (delayPhotoPosting == value)
                    return;

                delayPhotoPosting = value;
                OnPropertyChanged(nameof(DelayPhotoPosting));
            }
        }

        public bool AllowFriending
        {
            get => allowFriending;
            set
            {
                if (allowFriending == value)
                    return;

                allowFriending = value;
                OnPropertyChanged(nameof(AllowFriending));
            }
        }

        public bool AllowPhotoLocationTracking
        {
            get => allowPhotoLocationTracking;
            set
            {
                if (allowPhotoLocationTracking == value)
                    return;

                allowPhotoLocationTracking = value;
                OnPropertyChanged(nameof(AllowPhotoLocationTracking));
            }
        }

        public bool AllowProfilePhotoSharing
        {
            get => allowProfilePhotoSharing;
            set
            {
                if (allowProfilePhotoSharing == value)
                    return;

                allowProfilePhotoSharing = value;
                OnPropertyChanged(nameof(AllowProfilePhotoSharing));
            }
        }

        public bool AllowAllPhotoSharing
        {
            get => allowAllPhotoSharing;
            set
            {
                if (allowAllPhotoSharing == value)
                    return;

                allowAllPhotoSharing = value;
                OnPropertyChanged(nameof(AllowAllPhotoSharing));
            }
        }

        public Command SaveCommand { get; }
        public Command LogoutCommand { get; }
        public Command TermsOfServiceCommand { get; }
        public Command PrivacyPolicyCommand { get; }

        public SettingsViewModel()
        {
            SaveCommand = new Command(OnSaveClicked);
            LogoutCommand = new Command(OnLogoutClicked);
            TermsOfServiceCommand = new Command(OnTermsOfServiceClicked);
            PrivacyPolicyCommand = new Command(OnPrivacyPolicyClicked);

            // On Android VersionString goes to VersionNumber and BuildString to BuildNumber; on
            // every other platform the two are assigned the other way round.
            if (Device.RuntimePlatform == Device.Android)
            {
                VersionNumber = AppInfo.VersionString;
                BuildNumber = AppInfo.BuildString;
            }
            else
            {
                BuildNumber = AppInfo.VersionString;
                VersionNumber = AppInfo.BuildString;
            }
        }

        private async void OnSaveClicked(object obj)
        {
            // Saving goes ahead only when NetworkAccess is Internet or Local and
            // App.SimulateDisconnected is false; any other access state takes the else branch.
            var network = Connectivity.NetworkAccess;
            if ((network == NetworkAccess.Internet || network == NetworkAccess.Local) && !App.SimulateDisconnected)
            {
                // Only the six flags, the user's identifier and the update stamp are sent; the
                // flags come from the bound properties, not from App.UserModel.
                var userModel = new UserModel
                {
                    Id = App.UserIdentifier,
                    AllowFriending = AllowFriending,
                    AllowPhotoLocationTracking = AllowPhotoLocationTracking,
                    AllowAllPhotoSharing = AllowAllPhotoSharing,
                    AllowProfilePhotoSharing = AllowProfilePhotoSharing,
                    DelayPhotoPosting = DelayPhotoPosting,
                    AllowUseOfProfileAddress = AllowUseOfProfileAddress,
                    LastUpdateDate = DateTime.Now,
                    LastUpdateUser = App.UserId
                };
                try
                {
                    using (var client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                    {
                        var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(userModel), Encoding.UTF8, "application/json");
                        // The HTTP status code is not checked; the body is always read and parsed,
                        // and the outcome rests only on the StatusCode it carries.
                        var response = await client.PostAsync(App.BaseApiUrl + "UpdateUserSettings", content);
                        var responseContent = await response.Content.ReadAsStringAsync();
                        // The server's reply replaces the local userModel. An empty body
                        // deserializes to null, which the ?. below turns into the failure branch.
                        userModel = Newtonsoft.Json.JsonConvert.DeserializeObject<UserModel>(responseContent);

                        if (userModel?.StatusCode == StaticValues.Success)
                        {
                            // App.UserModel is replaced only when the reply's StatusCode equals
                            // StaticValues.Success; on any other value the app-wide model is left
                            // unchanged.
                            App.UserModel = userModel;
                            await Application.Current.MainPage.DisplayAlert("Profile", "Profile saved!", "ok");
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Profile", "Profile was not saved!!!", "ok");
                        }
                    }
                }
                catch (Exception)
                {
                    await Application.Current.MainPage.DisplayAlert("Profile", "Profile was not saved!!!", "ok");
                }
            }
            else
            {
                // With no network, no alert is shown; only the inherited StatusCode and
                // StatusMessage are set, so the view must bind to them to show anything.
                StatusCode = 100;
                StatusMessage = "No network connection";
            }
        }

        private void OnLogoutClicked(object obj)
        {
            // Only these two preference keys are reset, to 0 and an empty string; App's in-memory
            // user values are not touched here.
            Preferences.Set("useridentifier", 0);
            Preferences.Set("userid", string.Empty);
            // Assigning MainPage drops the whole current page stack, so the user cannot navigate
            // back into the settings screen.
            Application.Current.MainPage = new Views.LoginPage();
        }

        /// <summary>
        /// Terms of service link
        /// </summary>
        /// <param name="obj"></param>
        private async void OnTermsOfServiceClicked(object obj)
        {
            try
            {
                await Browser.OpenAsync(App.SettingModel.TermsOfServiceUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
                // Any exception thrown while opening the browser is caught and reported with this
                // alert instead of escaping the async void handler.
                await Application.Current.MainPage.DisplayAlert("Browser", "An error occurred opening browser.", "ok");
            }
        }

        /// <summary>
        /// Privacy policy link clicked
        /// </summary>
        /// <param name="obj"></param>
        private async void OnPrivacyPolicyClicked(object obj)
        {
            try
            {
                await Browser.OpenAsync(App.SettingModel.PrivacyPolicyUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Browser", "An error occurred opening browser.", "ok");
            }
        }

        /// <summary>
        /// Each assignment goes through a property setter, so the bound switches update. A null
        /// userModel throws on the first line.
        /// </summary>
        public void GetUserInfo(UserModel userModel)
        {
            AllowFriending = userModel.AllowFriending;
            AllowPhotoLocationTracking = userModel.AllowPhotoLocationTracking;
            AllowProfilePhotoSharing = userModel.AllowProfilePhotoSharing;
            AllowAllPhotoSharing = userModel.AllowAllPhotoSharing;
            DelayPhotoPosting = userModel.DelayPhotoPosting;
            AllowUseOfProfileAddress = userModel.AllowUseOfProfileAddress;
        }
    }
}
