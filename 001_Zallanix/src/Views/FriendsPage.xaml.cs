/*
 * Shows the current user's friends and pending invites, and lets the user accept invites or delete
 * friends and invites. Each time the page appears it builds a fresh view model, loads friend users
 * for App.UserIdentifier and only then binds it. Both button handlers read the row's view model
 * from the button's CommandParameter and ask for confirmation. They then call a DataAccessModel
 * operation and change the list only when the returned StatusCode equals StaticValues.Success.
 */
using System;
using System.Collections.Generic;
using VellaVex;
using Zallanix.Models;
using Zallanix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FriendsPage : ContentPage
    {
        /// <summary>
        /// Holds the view model loaded in OnAppearing; the click handlers remove rows from its
        /// FriendsViewModels collection.
        /// </summary>
        FriendsViewModel _friendsViewModel;
        public FriendsPage()
        {
            InitializeComponent();
            // Gives the XAML bindings a context until OnAppearing replaces it with loaded data.
            BindingContext = new FriendsViewModel();
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                _friendsViewModel = new FriendsViewModel();
                // The binding is assigned only after loading finishes; if loading throws, the
                // earlier BindingContext stays and the message is only written to the console.
                await _friendsViewModel.GetFriendUsers(App.UserIdentifier);
                BindingContext = _friendsViewModel;
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        async void OnInviteAcceptedClicked(object sender, EventArgs args)
        {
            // Declining the prompt does nothing; otherwise IsFriend decides whether the row's
            // invite is accepted or the friendship is removed.
            if(await Application.Current.MainPage.DisplayAlert("Invite", "Accept this invite?", "Yes", "No"))
            {
                var button = (ImageButton)sender;
                var viewModel = (FriendsViewModel)button.CommandParameter;
                if(viewModel != null)
                {
                    if(!viewModel.IsFriend)
                    {
                        // Accepting records a friendship from the current user to the row's Id.
                        var model = new UserFriendModel() { UserId = App.UserIdentifier, UserFriendId = viewModel.Id, CreateDate = DateTime.Now, CreateUser = App.UserId };
                        var result = await Models.DataAccessModel.AddUserFriendAsync(model);
                        if(result.StatusCode == StaticValues.Success)
                        {
                            // On success the row is updated in place rather than reloaded: it
                            // becomes a friend whose UserFriendId is its Id, the accept control
                            // hides, and the action image becomes the trashcan.
                            viewModel.IsFriend = true;
                            viewModel.UserFriendId = viewModel.Id;
                            viewModel.IsInvited = false;
                            viewModel.AcceptIsVisible = false;
                            viewModel.ActionImage = "trashcan.png";
                           }
                    }
                    else if(viewModel.IsFriend)
                    {
                        // This removal keys the pair by App.UserIdentifier and the row Id, whereas
                        // OnDeleteRejectClicked uses the row's UserId and UserFriendId.
                        var model = new UserFriendModel() { UserId = App.UserIdentifier, UserFriendId = viewModel.Id, StatusCode = StaticValues.Unknown};
                        var result = await Models.DataAccessModel.DeleteUserFriendAsync(model);
                        if(result.StatusCode == StaticValues.Success)
                        {
                            _friendsViewModel.FriendsViewModels.Remove(viewModel);
                        }   
                    }
                }                
            }                        
        }

        async void OnDeleteRejectClicked(object sender, EventArgs args)
        {
            var button = (ImageButton)sender;
            var viewModel = (FriendsViewModel)button.CommandParameter;
            if (viewModel != null)
            {   
                // A friend row deletes the friendship; any other row is treated as a pending
                // invite, identified by UserId and InviterUserId.
                if(viewModel.IsFriend)
                {
                    if (await Application.Current.MainPage.DisplayAlert("Buddy", "Delete this buddy?", "Yes", "No"))
                    {
                        var model = new UserFriendModel() { UserId = viewModel.UserId, UserFriendId = viewModel.UserFriendId, StatusCode = StaticValues.Unknown };
                        var result = await Models.DataAccessModel.DeleteUserFriendAsync(model);
                        if (result.StatusCode == StaticValues.Success)
                        {
                            _friendsViewModel.FriendsViewModels.Remove(viewModel);
                        }
                    }   
                }
                else
                {
                    if (await Application.Current.MainPage.DisplayAlert("Invite", "Delete this invite?", "Yes", "No"))
                    {
                        var model = new UserInviteModel() { UserId = viewModel.UserId, InviterUserId = viewModel.InviterUserId};
                        var result = await Models.DataAccessModel.DeleteUserInviteAsync(model);
                        if (result.StatusCode == StaticValues.Success)
                        {
                            // If the server does not report success, the row stays in the list and
                            // no message is shown.
                            _friendsViewModel.FriendsViewModels.Remove(viewModel);
                        }
                    }   
                }                                
            }
        }
    }
}
