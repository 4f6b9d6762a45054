/*
 * Backs the shell with one login command, which clears App.IsUserRegistered and then navigates to
 * the login page.
 */
using Zallanix.Helpers;
using Zallanix.Models;
using Zallanix.Views;
using VellaVex;
using System;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Zallanix.ViewModels
{
    public class AppShellViewModel : BaseViewModel
    {
        public Command LoginCommand { get; }

        public AppShellViewModel()
        {
            LoginCommand = new Command(OnLoginClicked);
        }
        private async void OnLoginClicked(object obj)
        {
            // Clear login information
            App.IsUserRegistered= false;
            // The leading slashes make the route absolute, replacing the current navigation stack.
            await Shell.Current.GoToAsync($"//{nameof(LoginPage)}");
        }
    }
}
