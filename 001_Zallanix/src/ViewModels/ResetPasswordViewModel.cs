/*
 * Runs the reset-password screen. When the bound command fires with a non-empty UserId and a
 * usable network, it posts that id as JSON to the SendResetEmail endpoint with the admin
 * credentials. It then either confirms and navigates back, or shows the server's or transport
 * error in an alert, so every path ends in a dialog.
 */
using Zallanix.Helpers;
using System;
using System.Net.Http;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using VellaVex;
using Newtonsoft.Json;

namespace Zallanix.ViewModels
{
    public class ResetPasswordViewModel : BaseViewModel
    {
        string userId;

        public string UserId
        {
            get => userId;
            set
            {
                // Skipping equal values keeps the binding from raising PropertyChanged when
                // nothing changed.
                if (userId == value)
                {
                    return;
                }

                userId = value;
                OnPropertyChanged(nameof(UserId));
            }
        }

        public Command ForgotPasswordCommand { get; }

        public ResetPasswordViewModel()
        {
            ForgotPasswordCommand = new Command(OnForgotPasswordClicked);
            // Starting at empty rather than null gives the entry a defined value, and the click
            // handler treats null and empty alike.
            UserId = string.Empty;
        }

        /// <summary>
        /// This is async void to fit the Command's void delegate; the network call and its parsing
        /// sit inside the try, so their failures surface as alerts.
        /// </summary>
        async void OnForgotPasswordClicked(object obj)
        {
            if (String.IsNullOrEmpty(UserId))
            {
                await App.Current.MainPage.DisplayAlert("Invalid Entry", "Emails must be entered", "ok");
            }
            else
            {
                var networkAccess = Connectivity.NetworkAccess;

                // Both Internet and Local count as online, and App.SimulateDisconnected forces the
                // offline alert even when a connection exists.
                if ((networkAccess == NetworkAccess.Internet || networkAccess == NetworkAccess.Local) && !App.SimulateDisconnected)
                {
                    try
                    {
                        using (var client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                        {
                            // Only UserId is filled in; the other LoginModel members are
                            // serialized with whatever values a new instance holds.
                            var loginModel = new LoginModel
                            {
                                UserId = userId
                            }; 
                             
                            var json = JsonConvert.SerializeObject(loginModel);
                            var stringContent = new StringContent(json, Encoding.UTF8, "application/json");

                            var response = await client.PostAsync(App.BaseApiUrl + "SendResetEmail", stringContent);
                            var responseString = await response.Content.ReadAsStringAsync();
                            // Only a StatusCode of 200 in the reply counts as sent; anything else shows
                            // the server's message and stays on the page.
                            var resultModel = JsonConvert.DeserializeObject<LoginModel>(responseString);

                            if (resultModel?.StatusCode == StaticValues.Success)
                            {
                                await App.Current.MainPage.DisplayAlert("Email Sent", "An email has been sent. Go to the link in the email to reset your password.", "ok");
                                // "..", a relative route, pops the shell back one level, so the
                                // page closes after the confirmation is dismissed.
                                await Shell.Current.GoToAsync("..");
                            }
                            else
                            {
                                // When the body deserializes to null or carries no message, the
                                // HTTP reason phrase is shown instead.
                                await App.Current.MainPage.DisplayAlert("Error", resultModel?.StatusMessage ?? response.ReasonPhrase, "ok");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        await App.Current.MainPage.DisplayAlert("Error", ex.Message, "ok");
                    }
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert("Error", "No Network Connection.", "ok");
                }
            }
        }
    }
}
