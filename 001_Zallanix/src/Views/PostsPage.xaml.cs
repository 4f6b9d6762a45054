using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zallanix.ViewModels;
using VellaVex;
using Zallanix.Models;

namespace Zallanix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PostsPage : ContentPage
	{
        private PostsViewModel _postsViewModel;
        private bool _refresh;
		
		public PostsPage()
		{
			InitializeComponent();

            _refresh = true;
		}
       
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                if (_postsViewModel == null)
                {
                    _postsViewModel = new PostsViewModel();
                }

                // Runs on every appearance, before the refresh check.
                _postsViewModel.UpdatePostFromDetail();

                if (_refresh)
                {
                    IsBusy = true;

                    // On the first appearance a fresh view model replaces the one above, and both
                    // lists load from id 0 before anything is bound.
                    _postsViewModel = new PostsViewModel();
                    await _postsViewModel.GetFriendsPhotos(App.UserIdentifier, 0);
                    await _postsViewModel.GetRecentPhotos(App.UserIdentifier, 0);

                    // Binding happens only after both loads finish, so the page never shows the
                    // lists half-filled.
                    BindingContext = _postsViewModel;

                    // Later appearances skip reloading and restore the tab saved in
                    // App.PostTypeDisplayed.
                    _refresh = false;
                    IsBusy = false;
                    SetRecentUI();
                }
                else
                {
                    if (App.PostTypeDisplayed == "B")
                    {
                        SetBuddiesUI();
                    }
                    else
                    {
                        SetRecentUI();
                    }
                }
            }
            catch(Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        void OnBuddiesButtonClicked(object sender, EventArgs e)
        {
            SetBuddiesUI();
        }

        void SetBuddiesUI()
        {
            // "B" and "R" are stored on App so that OnAppearing can restore the tab later.
            App.PostTypeDisplayed = "B";
            BuddiesButton.BackgroundColor = Color.FromHex("#ffffff");
            BuddiesButton.BorderWidth = 0;
            BuddiesDownArrow.IsVisible = true;
            BuddiesRightArrow.IsVisible = false;
            RecentButton.BackgroundColor = Color.FromHex("#f0e71e");
            RecentButton.BorderWidth = 1;
            RecentDownArrow.IsVisible = false;
            RecentRightArrow.IsVisible = true;
            _postsViewModel.FriendsPicsVisible = true;
            _postsViewModel.RecentPicsVisible = false;
        }

        void OnRecentButtonClicked(object sender, EventArgs e)
        {
            SetRecentUI();
        }

        void SetRecentUI()
        {
            App.PostTypeDisplayed = "R";
            BuddiesButton.BackgroundColor = Color.FromHex("#f0e71e");
            BuddiesButton.BorderWidth = 1;
            BuddiesDownArrow.IsVisible = false;
            BuddiesRightArrow.IsVisible = true;
            RecentButton.BackgroundColor = Color.FromHex("#ffffff");
            RecentButton.BorderWidth = 0;
            RecentDownArrow.IsVisible = true;
            RecentRightArrow.IsVisible = false;
            _postsViewModel.FriendsPicsVisible = false;
            _postsViewModel.RecentPicsVisible = true;
        }

        async void FriendsPostItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            PostsViewModel posts = e.Item as PostsViewModel;

            // Fetches the next page only when the last item scrolls into view; a one-item list
            // never triggers paging.
            if (_postsViewModel.FriendsPicsViewModels.Last() == posts && _postsViewModel.FriendsPicsViewModels.Count() != 1)
            {
                // LastFriendPhotoId is the paging cursor, where 0 means the first page.
                await _postsViewModel.GetFriendsPhotos(App.UserIdentifier, _postsViewModel.LastFriendPhotoId);
            }
        }

        async void RecentPostItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            PostsViewModel posts = e.Item as PostsViewModel;

            if (_postsViewModel.RecentPicsViewModels.Last() == posts && _postsViewModel.RecentPicsViewModels.Count() != 1)
            {
                await _postsViewModel.GetRecentPhotos(App.UserIdentifier, _postsViewModel.LastRecentPhotoId);
            }
        }

        async void OnInviteFriendClicked(object sender, EventArgs args)
        {
            // -1 is the status until a request returns or the parameter turns out null.
            UserInviteModel userInviteModel = new UserInviteModel{ StatusCode = -1 };
            ImageButton _image = (ImageButton)sender;
            PostsViewModel postsViewModel = (PostsViewModel)_image.CommandParameter;

            if (postsViewModel != null)
            {
                // IsInvited decides whether this tap sends or withdraws the invitation.
                if (!postsViewModel.IsInvited)
                {
                    userInviteModel = new UserInviteModel { UserId = postsViewModel.UserId, InviterUserId = App.UserIdentifier, UserName = App.UserId, CreateDate = DateTime.Now, CreateUser = App.UserId };
                    userInviteModel = await DataAccessModel.AddUserInviteAsync(userInviteModel);

                    // Local state changes only on a 200 status, so a failed call leaves IsInvited
                    // unchanged and the next tap repeats the same request.
                    if (userInviteModel.StatusCode == 200)
                    {  
                        // Every recent post by the same author is marked, but only the tapped
                        // post's icon changes. ToList takes a copy before the loop sets values.
                        foreach (PostsViewModel _post in _postsViewModel.RecentPicsViewModels.Where(p => p.UserId == postsViewModel.UserId).ToList())
                        {
                            _post.IsInvited = true;
                        }

                        postsViewModel.AddBuddyImage = "addbuddyon.png";
                    }      
                }
                else
                {
                    userInviteModel = new UserInviteModel { UserId = postsViewModel.UserId, InviterUserId = App.UserIdentifier };
                    userInviteModel = await DataAccessModel.DeleteUserInviteAsync(userInviteModel);

                    if (userInviteModel.StatusCode == 200)
                    {
                        foreach (PostsViewModel _post in _postsViewModel.RecentPicsViewModels.Where(p => p.UserId == postsViewModel.UserId).ToList())
                        {
                            _post.IsInvited = false;
                        }

                        postsViewModel.AddBuddyImage = "addbuddy.png";
                    }
                }
            }
            else
            {
                userInviteModel.StatusCode = 100;
                userInviteModel.StatusMessage = "No network connection";
            }
        }
    }
}
