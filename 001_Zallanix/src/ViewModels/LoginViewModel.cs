/*
 * Drives the sign-in screen: the bound UserId and Password are posted as JSON to the server's
 * login endpoint, and a successful reply becomes the app-wide signed-in state. OnLoginClicked
 * calls Login, which checks connectivity and App.SimulateDisconnected before any request and
 * catches request failures itself. On success the returned ids go into App statics and device
 * preferences, a new AppShell becomes the main page and navigation moves to the home route.
 * Otherwise an alert shows the status message. The register and forgot-password commands only
 * navigate, creating a shell first when none exists.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Zallanix.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VellaVex;
using Zallanix.Models;
using Plugin.FacebookClient;

namespace Zallanix.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private string userId;
        private string password;

        public string UserId 
        { 
            get
            { 
                return userId;
            }
            set
            {
                if (userId == value)
                {
                    return;
                }
                userId = value;
                OnPropertyChanged(nameof(UserId));
            }
        }
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                if (password == value)
                {
                    return;
                }
                password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public Command LoginCommand { get; }
        public Command ForgotPasswordCommand { get; }
        public Command RegisterCommand { get; }
        
        /// <summary>
        /// The logging call passes two flags that are true only when the settings or user model
        /// exists and has IsLogging set; a null model counts as off.
        /// </summary>
        public LoginViewModel()
        {
            // Display messages if user has turned logging on
            LogMessageHelper.LogMessage(App.UserId,
            App.UserIdentifier,
            "LoginViewModel: Constructor",
            App.SettingModel?.IsLogging == true,
            App.UserModel?.IsLogging == true );

            LoginCommand = new Command(OnLoginClicked);
            ForgotPasswordCommand = new Command(OnForgotPasswordClicked);
            RegisterCommand = new Command(OnRegisterClicked);

            // Starting from empty strings rather than null gives the entry fields and the JSON
            // body defined text; each assignment raises PropertyChanged because null differs from
            // empty.
            UserId = string.Empty;
            Password = string.Empty;
        }

        private async void OnLoginClicked(object obj)
        {
            IsBusy = true;
            // Login can yield null when the reply body deserializes to nothing, for example an
            // empty body; the fallback below gives the alert a message in that case.
            LoginModel loginModel = await Login();

            if (loginModel == null)
            {
                loginModel = new LoginModel()
                {
                    StatusMessage = "Unknown failure"
                };
            }
            IsBusy = false;
            if (loginModel != null && loginModel.StatusCode == StaticValues.Success)
            {
                App.IsUserRegistered = true;
                App.RefreshMap = true;
                App.UserIdentifier = loginModel.Id;
                App.UserId = loginModel.UserId;
                App.UserModel = DataAccessModel.GetUserModel(App.UserIdentifier);
                // The same ids are kept in device preferences under fixed keys so they outlive the
                // process, while the App statics serve the current session.
                Preferences.Set("useridentifier", loginModel.Id);
                Preferences.Set("userid", loginModel.UserId);

                // A new AppShell replaces the login page as the root, and the absolute route then
                // resets the shell's stack to the home page.
                Application.Current.MainPage = new AppShell();
                await Shell.Current.GoToAsync($"//HomePage");
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Invalid Login", $"Login failed. {loginModel.StatusMessage}", "ok");
            }
        }



        /// <summary>
        /// Starts at StatusCode -1. It is set to 100 when there is no Local or Internet access or
        /// when App.SimulateDisconnected is true. Otherwise it is replaced entirely by the server's
        /// reply, or, when the request or its reply fails, by a -1 status carrying the error.
        /// </summary>
        private async Task<LoginModel> Login()
        {
            LoginModel loginModel = new LoginModel()
            {
                IsLoggedIn = false,
                StatusCode = StaticValues.Unknown
            };

            NetworkAccess accessType = Connectivity.NetworkAccess;

            if ((accessType == NetworkAccess.Local ||
                accessType == NetworkAccess.Internet) &&
                App.SimulateDisconnected == false)
            {
                // The client is built from the admin credentials, not the user's; the user's
                // credentials travel only in the JSON body, and the using block disposes the
                // client after the single request.
                using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                {
                    loginModel = new LoginModel()
                    {
                        UserId = this.UserId,
                        Password = this.Password
                    };

                    StringContent content = new StringContent(JsonConvert.SerializeObject(loginModel), Encoding.UTF8, "application/json");
                    try
                    {
                        // The body is read and deserialized whatever the HTTP status, so the
                        // server's own StatusCode and StatusMessage decide success; any exception
                        // from sending, reading or parsing falls to the catch.
                        var result = await client.PostAsync(App.BaseApiUrl + "login", content);

                        string message = await result.Content.ReadAsStringAsync();
                        loginModel = JsonConvert.DeserializeObject<LoginModel>(message);
                    }
                    catch (Exception ex)
                    {
                        loginModel = new LoginModel { StatusCode = StaticValues.Unknown, StatusMessage = ex.Message };
                    }
                }
            }
            else
            {
                loginModel.StatusCode = 100;
                loginModel.StatusMessage = "No network connection";
            }
            return loginModel;
        }

        private async void OnRegisterClicked(object obj)
        {
            // Shell.Current is null while a plain page is the main page; setting a new AppShell
            // first gives the relative route a shell to navigate in.
            if (Shell.Current == null)
            {
                Application.Current.MainPage = new AppShell();
            }
            await Shell.Current.GoToAsync("RegisterPage");
        }
        private async void OnForgotPasswordClicked(object obj)
        {
            if (Shell.Current == null)
            {
                Application.Current.MainPage = new AppShell();
            }

            await Shell.Current.GoToAsync("ResetPasswordPage");
        }
    }

    
}
