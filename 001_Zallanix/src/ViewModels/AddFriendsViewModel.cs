/*
 * A view model used both as one row of an invite list and as the loader and command handler for
 * those rows. GetNonFriendUsers fetches users over HTTP when the device is connected and builds
 * one AddFriendsViewModel per user, with its handle, id, invite state, icon file name and photo.
 * Each command takes a row as its parameter. The invite command adds or deletes an invite through
 * DataAccessModel and updates that row's IsInvited and AddBuddyImage only on a success status. The
 * profile command navigates to ProfileDetailPage with the row's UserId.
 */
using Zallanix.Helpers;
using Zallanix.Models;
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

    public class AddFriendsViewModel : BaseViewModel
    {
        /// <summary>
        /// Set to an empty collection by the constructor; GetNonFriendUsers builds and returns its
        /// own collection rather than filling this one.
        /// </summary>
        public ObservableCollection<AddFriendsViewModel> InviteFriendsViewModels { get; set; }
        private ImageSource profilePhoto;
        private string inviteButtonText;
        private int userId;
        public int UserId
        {
            get => userId;
            set
            {
                // The equality guard keeps unchanged assignments from raising PropertyChanged, and
                // the other setters follow the same pattern.
                if (userId == value)
                    return;
                userId = value;
                OnPropertyChanged(nameof(UserId));
            }
        }
        private int inviterUserId;
        public int InviterUserId
        {
            get => inviterUserId;
            set
            {
                if (inviterUserId == value)
                    return;
                inviterUserId = value;
                OnPropertyChanged(nameof(InviterUserId));
            }
        }
        private string addBuddyImage;
        public string AddBuddyImage
        {
            get => addBuddyImage;
            set
            {
                if (addBuddyImage == value)
                    return;
                addBuddyImage = value;
                OnPropertyChanged(nameof(AddBuddyImage));
            }
        }
        private bool isInvited;
        public bool IsInvited
        {
            get => isInvited;
            set
            {
                if (isInvited == value)
                    return;
                isInvited = value;
                OnPropertyChanged(nameof(IsInvited));
            }
        }
        private string handle;
        public string Handle
        {
            get => handle;
            set
            {
                if (handle == value)
                    return;
                handle = value;
                OnPropertyChanged(nameof(Handle));
            }
        }
        public ImageSource ProfilePhoto
        {
            get => profilePhoto;
            set
            {
                if (profilePhoto == value)
                    return;
                profilePhoto = value;
                OnPropertyChanged(nameof(ProfilePhoto));
            }
        }
        public string InviteButtonText
        {
            get => inviteButtonText;
            set
            {
                if (inviteButtonText == value)
                    return;
                inviteButtonText = this.IsInvited ? "Invited" : "Invite";
                OnPropertyChanged(nameof(InviteButtonText));
            }
        }

        public Command UserInviteCommand { get; }
        public Command ProfileDetailCommand { get; }

        public AddFriendsViewModel()
        {
            InviteFriendsViewModels = new ObservableCollection<AddFriendsViewModel>();
            // Each async handler is wrapped in an async lambda, and obj is the command parameter;
            // the handlers cast it to AddFriendsViewModel, so a parameter of another type throws
            // InvalidCastException.
            UserInviteCommand = new Command(async (obj) => await OnUserInviteClicked(obj));
            ProfileDetailCommand = new Command(async (obj) => await OnProfileDetailClicked(obj));
        }

        public async Task OnProfileDetailClicked(object obj)
        {
            if(obj != null)
            {
                AddFriendsViewModel model = (AddFriendsViewModel)obj;
                // A null parameter does nothing; otherwise the route carries the id as a query,
                // e.g. UserId 42 gives "ProfileDetailPage?userId=42".
                await Shell.Current.GoToAsync($"{nameof(ProfileDetailPage)}?userId={model.UserId}");
            }
        }
        public async Task OnUserInviteClicked(object obj)
        {
            // Unknown is only the starting status, and it is replaced by the data access result
            // whenever a call is made.
            UserInviteModel model = new UserInviteModel() { StatusCode = StaticValues.Unknown };
            if (obj != null)
            {
                AddFriendsViewModel viewModel = (AddFriendsViewModel)obj;
                // The row's current state picks the call: a row not yet invited gets an invite
                // added, an invited row gets it deleted.
                if(!viewModel.IsInvited)
                {
                    // The current user is the inviter, and App.UserId fills both UserName and
                    // CreateUser.
                    model = new UserInviteModel
                    {
                        UserId = viewModel.UserId,
                        InviterUserId = App.UserIdentifier,
                        UserName = App.UserId,
                        CreateDate = DateTime.Now,
                        CreateUser = App.UserId
                    };
                    model = await DataAccessModel.AddUserInviteAsync(model);
                    // State and icon change only on success, so a failed call leaves the row
                    // showing its previous state.
                    if (model.StatusCode == StaticValues.Success)
                    {
                        viewModel.IsInvited = true;
                        viewModel.AddBuddyImage = "addbuddyon.png";
                    }
                }
                else
                {
                    // The delete request carries only the two ids, invitee and inviter.
                    model = new UserInviteModel
                    {
                        UserId = viewModel.UserId,
                        InviterUserId = App.UserIdentifier
                    };
                    model = await DataAccessModel.DeleteUserInviteAsync(model);
                    if (model.StatusCode == StaticValues.Success)
                    {
                        viewModel.IsInvited = false;
                        viewModel.AddBuddyImage = "addbuddy.png";
                    }
                }
            }
            else
            {
                model.StatusCode = 100;
                model.StatusMessage = "No network connection";
            }
        }
        public async Task<ObservableCollection<AddFriendsViewModel>> GetNonFriendUsers(int Id)
        {
            ObservableCollection<AddFriendsViewModel> result = new ObservableCollection<AddFriendsViewModel>();
            NetworkAccess access = Connectivity.NetworkAccess;

            // With no Internet or Local access, or while disconnection is simulated, no request is
            // sent and the empty collection is returned.
            if ((access == NetworkAccess.Internet || access == NetworkAccess.Local) && !App.SimulateDisconnected)
            {
                // The client is built with the admin credentials and disposed once the request and
                // parsing finish.
                using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                {
                    // Example URL: base URL plus "GetNonFriendUsers?userId=7". GetStringAsync
                    // throws on a non-success HTTP status, and the exception propagates to the
                    // caller.
                    string rawResponse = await client.GetStringAsync(string.Format("{0}GetNonFriendUsers?userId={1}", App.BaseApiUrl, Id));
                    List<UserModel> models = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserModel>>(rawResponse);
                    foreach (UserModel model in models)
                    {
                        AddFriendsViewModel viewModel = new AddFriendsViewModel();
                        viewModel.Handle = model.Handle;
                        viewModel.UserId = model.Id;
                        viewModel.InviterUserId = App.UserIdentifier;
                        viewModel.IsInvited = model.IsInvited;
                        viewModel.AddBuddyImage = model.IsInvited ? "addbuddyon.png" : "addbuddy.png";
                        // Non-empty photo bytes become a stream factory that opens a new
                        // MemoryStream each time the image is loaded; null or empty bytes fall
                        // back to the bundled placeholder file.
                        if (model.Photo != null && model.Photo.Length > 0)
                        {
                            viewModel.ProfilePhoto = ImageSource.FromStream(() => new MemoryStream(model.Photo));
                        }
                        else
                        {
                            viewModel.ProfilePhoto = ImageSource.FromFile("userfillimage.png");
                        }

                        result.Add(viewModel);

                    }


                }

            }
            return result;
        }
    }
}
