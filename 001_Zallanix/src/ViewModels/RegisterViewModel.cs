/*
 * Validates the sign-up form and registers the user with the web API. OnRegisterClicked trims and
 * checks the fields, then calls RegisterUser, which posts them and returns the server's
 * RegisterModel. On Success the new identifiers go into Preferences and App, and the main page
 * becomes AppShell. The terms and privacy commands open links from App.SettingModel in the
 * browser.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Zallanix.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using VellaVex;

namespace Zallanix.ViewModels
{
    public class RegisterViewModel : BaseViewModel
    {
        #region properties
        private int id;

        /// <summary>
        /// Backs UserId, which the form checks as an email address.
        /// </summary>
        private string userid;
        private string userName;
        private string password;
        private string repeatpassword;
        private string handle;

        public int Id
        {
            get => id;
            set
            {
                if (id == value) { return; }

                id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public string UserId
        {
            get => userid;
            set
            {
                if (userid == value) { return; }

                userid = value;
                OnPropertyChanged(nameof(UserId));
            }
        }

        public string UserName
        {
            get => userName;
            set
            {
                if (userName == value) { return; }

                userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        public string Handle
        {
            get => handle;
            set
            {
                if (handle == value) { return; }

                handle = value;
                OnPropertyChanged(nameof(Handle));
            }
        }

        public string Password
        {
            get => password;
            set
            {
                if (password == value) { return; }

                password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public string RepeatPassword
        {
            get => repeatpassword;
            set
            {
                if (repeatpassword == value) { return; }

                repeatpassword = value;
                OnPropertyChanged(nameof(RepeatPassword));
            }
        }
        #endregion properties

        #region commands
        public Command RegisterCommand { get; }
        public Command TermsOfServiceCommand { get; }
        public Command PrivacyPolicyCommand { get; }

        #endregion commands

        public RegisterViewModel()
        {
            // RegisterCommand uses the parameterless Command overload, so OnRegisterClicked takes
            // no argument, unlike the other two handlers.
            RegisterCommand = new Command(OnRegisterClicked);
            TermsOfServiceCommand = new Command(OnTermsOfServiceClicked);
            PrivacyPolicyCommand = new Command(OnPrivacyPolicyClicked);
        }

        #region methods
        /// <summary>
        /// Runs every check and keeps only the last failing message, so checks further down win:
        /// with Handle and UserId both empty, the alert reads Email must be entered. Password
        /// strength is tested only when every earlier check has passed.
        /// </summary>
        private async void OnRegisterClicked()
        {
            var isEntryValid = true;
            var validationErrorMessage = String.Empty;
            // Writes the trimmed values back into the bound properties, so the form shows them,
            // and turns null into empty so the checks below never meet null.
            Password = Password == null ? string.Empty : Password.Trim();
            RepeatPassword = RepeatPassword == null ? string.Empty : RepeatPassword.Trim();
            if (Password != RepeatPassword)
            {
                validationErrorMessage = "Password and Repeat Password Don't Match."; isEntryValid = false;
            }
            if (String.IsNullOrWhiteSpace(RepeatPassword))
            {
                validationErrorMessage = "Repeat Password must be entered."; isEntryValid = false;
            }
            if (String.IsNullOrWhiteSpace(Password))
            {
                validationErrorMessage = "Password must be entered."; isEntryValid = false;
            }
            if (String.IsNullOrWhiteSpace(Handle))
            {
                validationErrorMessage = "Handle must be entered."; isEntryValid = false;
            }
            if (String.IsNullOrWhiteSpace(UserName))
            {
                validationErrorMessage = "User Name must be entered."; isEntryValid = false;
            }
            if (String.IsNullOrWhiteSpace(UserId))
            {
                validationErrorMessage = "Email must be entered."; isEntryValid = false;
            }
            else
            {
                Regex regex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
                if (!regex.IsMatch(UserId))
                {
                    validationErrorMessage = "Email must be a valid email address."; isEntryValid = false;
                }
            }
            if (isEntryValid == true)
            {
                Regex digitRegex = new Regex(@"[0-9]+");
                Regex upperCaseRegex = new Regex(@"[A-Z]+");
                Regex lowerCaseRegex = new Regex(@"[a-z]+");
                Regex symbolRegex = new Regex(@"[!@#$%^&*()_+=\[{\]};:<>|./?,-]");
                // Requires at least 8 characters, a lower-case and an upper-case letter, and
                // either a digit or one of the listed symbols: Abcdefg1 passes, while abcdefg1 (no
                // upper case) and Abc1 (too short) fail.
                if (!lowerCaseRegex.IsMatch(Password) || !upperCaseRegex.IsMatch(Password) || Password.Length < 8 || !(digitRegex.IsMatch(Password) || symbolRegex.IsMatch(Password)))
                {
                    validationErrorMessage = "Password must be:" + System.Environment.NewLine + "At least 8 characters long" + System.Environment.NewLine + "contain at least one upper-case letter" + System.Environment.NewLine + "contain at least one lower-case letter" + System.Environment.NewLine + "contain at least one symbol.";
                    isEntryValid = false;
                }
            }

            if (!isEntryValid)
            {
                await Application.Current.MainPage.DisplayAlert("Invalid Entry", validationErrorMessage, "ok");
                return;
            }

            // IsBusy is cleared on both the success and the exception path before any alert is
            // shown.
            IsBusy = true;
            try
            {
                RegisterModel registerModel = await RegisterUser();

                // A null result, such as an empty reply body, becomes a failure with a generic
                // message, so the else branch can read StatusMessage.
                if (registerModel == null)
                {
                    registerModel = new RegisterModel { StatusMessage = "Unknown failure" };
                }
                IsBusy = false;

                if (registerModel != null && registerModel.StatusCode == StaticValues.Success)
                {
                    // The server's Id and UserId are persisted under these keys, and Id also
                    // becomes App.UserIdentifier below.
                    Preferences.Set("useridentifier", registerModel.Id);
                    Preferences.Set("userid", registerModel.UserId);

                    await Application.Current.MainPage.DisplayAlert("Valid Registration", "You are now registered.", "ok");
                    App.IsUserRegistered = true;
                    App.UserIdentifier = registerModel.Id;
                    // Replacing MainPage swaps the registration screen for the app shell.
                    Application.Current.MainPage = new AppShell();
                }
                else
                {
                    // Without a connection this shows No network connection, the status that
                    // RegisterUser set.
                    await Application.Current.MainPage.DisplayAlert("Invalid Registration", "Registration failed. " + registerModel.StatusMessage, "ok");
                }
            }
            catch (Exception ex)
            {
                // Clears the flag here too, because an exception can skip the reset in the try
                // block.
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("Invalid Registration", "Registration failed. " + ex.Message, "ok");
            }
        }

        /// <summary>
        /// Any failure to open the link shows an alert instead of escaping the async void handler.
        /// </summary>
        private async void OnTermsOfServiceClicked(object obj)
        {
            try
            {
                await Browser.OpenAsync(App.SettingModel.TermsOfServiceUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Browser", "An error occurred opening browser.", "ok");
            }
        }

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
        /// Returns a model with status 100 when there is no connection. Otherwise it posts the
        /// email, password, name and handle and returns the deserialized reply, which is null if
        /// the body does not deserialize to a model.
        /// </summary>
        private async Task<RegisterModel> RegisterUser()
        {
            RegisterModel registerModel = new RegisterModel();

            var networkAccess = Connectivity.NetworkAccess;
            if ((networkAccess == NetworkAccess.Internet || networkAccess == NetworkAccess.Local) && App.SimulateDisconnected == false)
            {
                using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                {
                    registerModel = new RegisterModel
                    {
                        UserId = this.UserId,
                        Password = this.Password,
                        UserName = this.UserName,
                        Handle = this.Handle
                    };

                    var content = new StringContent(JsonConvert.SerializeObject(registerModel), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(App.BaseApiUrl + "RegisterUser", content);
                    // The server's reply replaces the request model, so the caller sees the
                    // server's status, message and Id rather than the values that were sent.
                    registerModel = JsonConvert.DeserializeObject<RegisterModel>(await response.Content.ReadAsStringAsync());
                }
            }
            else
            {
                // Status 100 marks the offline case, and OnRegisterClicked reports it like any
                // other failed registration.
                registerModel.StatusCode = 100;
                registerModel.StatusMessage = "No network connection";
            }

            return registerModel;
        }
        #endregion methods
    }
}
