/*
 * Backs the friends page and also serves as each row of its own friend list. GetFriendUsers
 * replaces FriendsViewModels with an empty collection, then, when online, fetches the users for
 * the given id and adds one row per user, mapping the API's fields and choosing a photo or a
 * placeholder. Because the setter raises FriendsViewModels, a bound view sees the new collection
 * and then each added row through the collection's own change events. Tapping a row sends it to
 * OnProfileDetailClicked, which opens the profile page for that row's Id.
 */
using Zallanix.Helpers;
using Zallanix.Views;
using VellaVex;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Zallanix.ViewModels
{
    public class FriendsViewModel : BaseViewModel
    {
        /// <summary>
        /// The backing store is itself a private auto-property; the public setter compares by
        /// reference, so only assigning a different collection instance notifies.
        /// </summary>
        ObservableCollection<FriendsViewModel> friendsViewModels { get; set; }
        public ObservableCollection<FriendsViewModel> FriendsViewModels
        {
            get => friendsViewModels;
            set
            {
                if (friendsViewModels == value)
                    return;

                friendsViewModels = value;
                OnPropertyChanged("FriendsViewModels");
            }
        }

        int id;
        /// <summary>
        /// Each setter returns early on an equal value, so PropertyChanged fires only on a real
        /// change.
        /// </summary>
        public int Id
        {
            get => id;
            set
            {
                if (id == value)
                    return;

                id = value;
                OnPropertyChanged("Id");
            }
        }

        int userId;
        public int UserId
        {
            get => userId;
            set
            {
                if (userId == value)
                    return;

                userId = value;
                OnPropertyChanged("UserId");
            }
        }

        int inviterUserId;
        public int InviterUserId
        {
            get => inviterUserId;
            set
            {
                if (inviterUserId == value)
                    return;

                inviterUserId = value;
                OnPropertyChanged("InviterUserId");
            }
        }

        int userFriendId;
        public int UserFriendId
        {
            get => userFriendId;
            set
            {
                if (userFriendId == value)
                    return;

                userFriendId = value;
                OnPropertyChanged("UserFriendId");
            }
        }

        ImageSource photo;
        public ImageSource Photo
        {
            get => photo;
            set
            {
                if (photo == value)
                    return;

                photo = value;
                OnPropertyChanged("Photo");
            }
        }

        string handle;
        public string Handle
        {
            get => handle;
            set
            {
                if (handle == value)
                    return;

                handle = value;
                OnPropertyChanged("Handle");
            }
        }

        string actionImage;
        public string ActionImage
        {
            get => actionImage;
            set
            {
                if (actionImage == value)
                    return;

                actionImage = value;
                OnPropertyChanged("ActionImage");
            }
        }
        
        bool isFriend;
        public bool IsFriend
        {
            get => isFriend;
            set
            {
                if (isFriend == value)
                    return;

                isFriend = value;
                OnPropertyChanged("IsFriend");
            }
        }

        bool isInvited;
        public bool IsInvited
        {
            get => isInvited;
            set
            {
                if (isInvited == value)
                    return;

                isInvited = value;
                OnPropertyChanged("IsInvited");
            }
        }

        /// <summary>
        /// Set in GetFriendUsers to IsInvited &amp;&amp; !IsFriend: invited and not yet a friend
        /// gives true, invited and already a friend gives false.
        /// </summary>
        bool acceptIsVisible;
        public bool AcceptIsVisible
        {
            get => acceptIsVisible;
            set
            {
                if (acceptIsVisible == value)
                    return;

                acceptIsVisible = value;
                OnPropertyChanged("AcceptIsVisible");
            }
        }

        public Command ProfileDetailCommand { get; }
        public Command InviteCommand { get; }

        public FriendsViewModel()
        {
            // Rows built in GetFriendUsers also run this constructor, so each row gets its own
            // empty list and commands.
            FriendsViewModels = new ObservableCollection<FriendsViewModel>();

            ProfileDetailCommand = new Command(async (obj) => await OnProfileDetailClicked(obj));

            // Ignores any parameter and opens the InvitePage route.
            InviteCommand = new Command(async () => await Shell.Current.GoToAsync("InvitePage"));
        }

        /// <summary>
        /// Public, so it can also be called directly; a null parameter does nothing.
        /// </summary>
        public async Task OnProfileDetailClicked(object obj)
        {
            if (obj != null)
            {
                var item = (FriendsViewModel)obj;
                // nameof ties the route text to the page class name; the query key is userId but
                // carries the row's Id, which comes from the API's Id field.
                await Shell.Current.GoToAsync($"{nameof(ProfileDetailPage)}?userId={item.Id}");
            }
        }

        public async Task GetFriendUsers(int UserId)
        {
            // Replaced before the connectivity check, so offline or a failed status ends with an
            // empty list rather than the previous one.
            FriendsViewModels = new ObservableCollection<FriendsViewModel>();
            var net = Connectivity.NetworkAccess;
            if ((net == NetworkAccess.Internet || net == NetworkAccess.Local) && !App.SimulateDisconnected)
            {
                
                // A client with the admin credentials is created per call and disposed at the end
                // of the block; unlike GetEvents, each step is awaited instead of blocked on.
                using (var client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                {
                    // The UserId parameter shadows the property of the same name. A failed request
                    // status leaves the list empty.
                    var response = await client.GetAsync($"{App.BaseApiUrl}GetFriendUsers?userId={UserId}");
                    if (!response.IsSuccessStatusCode)
                        return;
                    var returnString = await response.Content.ReadAsStringAsync();
                    var friends = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserModel>>(returnString);

                    foreach (var friend in friends)
                    {
                        var friendsViewModel = new FriendsViewModel();
                        friendsViewModel.Id = friend.Id;
                        // The row's UserId is filled from the API's FriendInviteUserId, not from a
                        // field named UserId.
                        friendsViewModel.UserId = friend.FriendInviteUserId;
                        friendsViewModel.UserFriendId = friend.UserFriendId;
                        friendsViewModel.InviterUserId = friend.InviterUserId;
                        friendsViewModel.Handle = friend.Handle;
                        friendsViewModel.IsFriend = friend.IsFriend;
                        friendsViewModel.IsInvited = friend.IsInvited;
                        friendsViewModel.AcceptIsVisible = friend.IsInvited && !friend.IsFriend;
                        friendsViewModel.ActionImage = friend.IsFriend ? "trashcan.png" : "trashcan.png";
                        
                        // A null or zero-length photo falls back to the bundled userfillimage.png;
                        // otherwise the factory reopens the byte array on each load.
                        if (friend.Photo != null && friend.Photo.Length > 0)
                        {
                            friendsViewModel.Photo = ImageSource.FromStream(() => new MemoryStream(friend.Photo));
                        }
                        else
                        {
                            friendsViewModel.Photo = ImageSource.FromFile("userfillimage.png");
                        }

                        FriendsViewModels.Add(friendsViewModel);
                    }
                }
            }
        }

    }
}
