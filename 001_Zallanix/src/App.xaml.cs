/*
 * Starts the app by loading settings and lookup data into static properties on App, restoring the
 * stored user from device preferences and then routing the shell to the home or login page. Other
 * code reads these statics as shared global state. The constructor calls SetApplicationSettings
 * without awaiting it, but everything before that method's first await runs before the constructor
 * continues, so IsUserRegistered is already set when navigation is chosen. Only the advertisement
 * list arrives later. Initialization errors are logged and shown in an alert.
 */
using VellaVex;
using Zallanix.Helpers;
using Zallanix.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zallanix
{
    public partial class App : Application
    {
		/// <summary>
		/// Stays null until the awaited advertisement fetch at the end of SetApplicationSettings
		/// completes, which can be after the first page appears.
		/// </summary>
		public static List<AdvertisementModel> AdvertisementModels;
		public static bool IsUserRegistered { get; set; }
        public static string BaseApiUrl { get; set; }
		public static bool SimulateDisconnected { get; set; }
		public static bool RefreshMap { get; set; }
		public static bool UpdateMap { get; set; }
		public static int UserIdentifier { get; set; }
        public static string UserId { get; set; }
        public static decimal Latitude { get; set; }
		public static decimal Longitude { get; set; }
		public static decimal CurrentLatitude { get; set; }
		public static decimal CurrentLongitude { get; set; }
		public static int CurrentLocationDistance { get; set; }
        public static int MapLocationsLimit { get; set; }
        public static List<MapLocation> MapLocations { get; set; }
		public static int PageSize { get; set; }
		public static int MapPageSize { get; set; }
		public static List<RewardType> RewardTypes { get; set; }
        public static List<RedemptionTypeModel> RedemptionTypes { get; set; }
		public static UserModel UserModel { get; set; }
		public static SettingModel SettingModel { get; set; }
		public static int LastMapId { get; set; }
		public static int FriendedPhotoId { get; set; }
		public static int AcknowledgedPhotoId { get; set; }
		public static string PostTypeDisplayed { get; set; }
		public static string FacebookToken { get; set; }
		public static string AdminUserId { get; set; }
		public static string AdminPassword { get; set; }
		public static int ZoomLimit { get; set; }

        public App()
        {
            InitializeComponent();

            SetApplicationSettings();
 
            // Reset to -1 on every launch, after the synchronous part of SetApplicationSettings
            // has run.
            FriendedPhotoId = -1;
            AcknowledgedPhotoId = -1;

            MainPage = new AppShell();

            // Null-conditional checks keep this log call working when settings or the user failed
            // to load and SetApplicationSettings fell into its catch block.
            LogMessageHelper.LogMessage(App.UserId, App.UserIdentifier, string.Format("{0}: IsUserRegistered: {1}",
                "App", App.IsUserRegistered),
                SettingModel?.IsLogging == true, UserModel?.IsLogging == true);

            // Relies on IsUserRegistered having been set synchronously inside
            // SetApplicationSettings; the "//" prefix makes each route absolute, replacing the
            // shell's navigation stack. The navigation task is not awaited.
            if (App.IsUserRegistered)
            {
                Shell.Current.GoToAsync("//HomePage");
            }
            else
            {
                Shell.Current.GoToAsync("//LoginPage");
            }
        }

        private async void SetApplicationSettings()
        {
            try
            {
                BaseApiUrl = Environment.GetEnvironmentVariable("ZALLANIX_API_URL") ?? "https://mobileapi.example/api/";
                AdminUserId = "ServiceApiAdmin";
                AdminPassword = "<ADMIN_PASSWORD>";

                SettingModel = DataAccessModel.GetSettingModel();
                SimulateDisconnected = false;
                // Each missing setting falls back to 0 through the null-coalescing operator.
                MapLocationsLimit = SettingModel.MapLocationsLimit ?? 0;
                MapLocations = new List<MapLocation>();
                PageSize = SettingModel.PageSize ?? 0;
                MapPageSize = SettingModel.MapPageSize ?? 0;
                ZoomLimit = SettingModel.ZoomLimit ?? 0;
                PostTypeDisplayed = "R";

                // Defaults of 0 and an empty string mean no user was saved on this device.
                UserIdentifier = Preferences.Get("useridentifier", 0);
                UserId = Preferences.Get("userid", string.Empty);

                if (UserIdentifier > 0)
                {
                    UserModel userModel = DataAccessModel.GetUserModel(UserIdentifier);

                    // A stored user marked inactive ends the process before any page is shown.
                    if (userModel != null && !userModel.Active)
                    {
                        Environment.Exit(0);
                    }

                    // A stored identifier with no matching record is cleared. For example, a saved
                    // useridentifier of 42 with a null lookup becomes 0, so IsUserRegistered is
                    // false and the constructor routes to the login page.
                    if ((userModel == null) || (userModel.Id == 0))
                    {
                        UserIdentifier = 0;
                    }
                }

                IsUserRegistered = UserIdentifier > 0;

                RefreshMap = true;

                // Fetched again even when UserIdentifier was just reset to 0, and the result is
                // what the logging calls below read.
                UserModel = DataAccessModel.GetUserModel(UserIdentifier);

                RewardTypes = DataAccessModel.GetRewardTypes();
                RedemptionTypes = DataAccessModel.GetRedemptionTypes();

                LogMessageHelper.LogMessage(App.UserId, App.UserIdentifier,
                    string.Format("SetApplicationSettings: Before SetCurrentLatLong"),
                    SettingModel.IsLogging, UserModel.IsLogging);

                LocationHelper.SetCurrentLatLong();

                LogMessageHelper.LogMessage(App.UserId, App.UserIdentifier,
                    string.Format("SetApplicationSettings: After SetCurrentLatLong"),
                    SettingModel.IsLogging, UserModel.IsLogging);

                // This is the first await, so the constructor resumes here and finishes setting
                // MainPage while the fetch is still running.
                AdvertisementModels = await DataAccessModel.GetAdvertisementModelsAsync();
            }

            catch (Exception ex)
            {
                LogMessageHelper.LogMessage(App.UserId, App.UserIdentifier,
                  String.Format("SetApplicationSettings: Exception: {0}", ex.Message),
                    SettingModel?.IsLogging == true, UserModel?.IsLogging == true);

                // Thrown before the first await, this runs inside the constructor before MainPage
                // is set; yielding lets the constructor finish so the alert has a page.
                await Task.Yield();
                await Application.Current.MainPage.DisplayAlert("Error", "Initialization error: " + ex.Message, "ok");
            }
        }

        /// <summary>
        /// The lifecycle hooks do no work; all startup state is set in the constructor.
        /// </summary>
        protected override void OnStart()
        {
			
		}

        protected override void OnSleep()
        {
            
        }

        protected override void OnResume()
        {
			
		}
	}
}
