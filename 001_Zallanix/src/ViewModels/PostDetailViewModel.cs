/*
 * Backs the detail page of one photo post. GetPhoto fetches the photo by id through
 * DataAccessModel and fills the author, text, location, rating stars, cheer count, and the
 * enabled, visible and image state of the cheer and buddy buttons. The three commands take a
 * PostDetailViewModel as their parameter and read only that object's Id, UserId, flags and
 * coordinates, never this instance's own fields, so the parameter decides which photo is acted on.
 * Until GetPhoto has filled it, that object holds default values such as id 0. The cheer and
 * invite handlers call the server and change the local flags, counter and images only when it
 * reports success. Opening the map copies the coordinates into App fields before navigating.
 */
using Zallanix.Models;
using VellaVex;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zallanix.ViewModels
{
    /// <summary>
    /// Detail view model for one post. It shows the post's photo, a star rating, the cheer toggle
    /// and the invite-buddy toggle.
    /// </summary>
    public class PostDetailViewModel : BaseViewModel
    {
        #region Private Variables

        /// <summary>
        /// Backing fields for the bindable properties below. Each setter returns early when the
        /// value is unchanged, so PropertyChanged is raised only on a real change, and GetPhoto can
        /// assign everything on every load without redrawing bindings that did not change.
        /// </summary>
        private bool isInvited;
        private bool addBuddyVisible;
        private int id;
        private int userId;
        private string handle;
        private string location;
        private string description;
        private ImageSource photo;
        /// <summary>
        /// Null means the photo has no stored coordinate, which is distinct from 0 in the equality
        /// checks of the setters.
        /// </summary>
        private decimal? latitude;
        private decimal? longitude;
        private bool isFriend;
        /// <summary>
        /// Set only by GetPhoto. Toggling a cheer does not change it, so it keeps the value from
        /// the last load until the photo is fetched again.
        /// </summary>
        private bool isAcknowledgedCountVisible;
        private bool addCheersEnabled;
        private bool addBuddyEnabled;
        private bool isAcknowledged;
        private int acknowledgeCount;
        /// <summary>
        /// Holds an image file name, either "cheers.png" or "cheerson.png". GetPhoto and the cheer
        /// handler use the same two names, and a change to one must be made in both.
        /// </summary>
        private string cheersImage;
        /// <summary>
        /// Holds either "addbuddy.png" or "addbuddyon.png", set by GetPhoto from the loaded flag
        /// and by the invite handler after a successful add or delete.
        /// </summary>
        private string addBuddyImage;
        /// <summary>
        /// One flag per star. GetPhoto sets the first n to true for a rating n from 1 to 5 and all
        /// five to false otherwise.
        /// </summary>
        private bool star1Isvisible;
        private bool star2Isvisible;
        private bool star3Isvisible;
        private bool star4Isvisible;
        private bool star5Isvisible;

        #endregion

        #region Object and Data variables

        /// <summary>
        /// Decides the direction of InviteFriendCommand. False sends an add request and true sends
        /// a delete request, and the flag flips only when that request succeeds.
        /// </summary>
        public bool IsInvited
        {
            get
            {
                return this.isInvited;
            }

            set
            {
                if (this.isInvited == value)
                {
                    return;
                }

                this.isInvited = value;
                this.OnPropertyChanged(nameof(IsInvited));
            }
        }

        /// <summary>
        /// Set together with AddBuddyEnabled in GetPhoto, and both take the same value.
        /// </summary>
        public bool AddBuddyVisible
        {
            get
            {
                return this.addBuddyVisible;
            }

            set
            {
                if (this.addBuddyVisible == value)
                {
                    return;
                }

                this.addBuddyVisible = value;
                this.OnPropertyChanged(nameof(AddBuddyVisible));
            }
        }

        /// <summary>
        /// The photo id taken from the loaded model. The handlers use it as UserPhotoId for cheers,
        /// as mapId in the map route, and as the value stored in App.FriendedPhotoId and
        /// App.AcknowledgedPhotoId.
        /// </summary>
        public int Id
        {
            get
            {
                return this.id;
            }

            set
            {
                if (this.id == value)
                {
                    return;
                }
                this.id = value;
                this.OnPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// The id of the photo's owner. GetPhoto compares it with App.UserIdentifier to disable
        /// cheering and befriending one's own photo, and the invite handler sends it as the
        /// invitee.
        /// </summary>
        public int UserId
        {
            get
            {
                return userId;
            }

            set
            {
                if (this.userId == value)
                {
                    return;
                }

                this.userId = value;
                this.OnPropertyChanged(nameof(UserId));
            }
        }

        public string Handle
        {
            get
            {
                return this.handle;
            }

            set
            {
                if (this.handle == value)
                {
                    return;
                }

                this.handle = value;
                this.OnPropertyChanged(nameof(Handle));
            }
        }

        /// <summary>
        /// Filled by GetPhoto as the trimmed address, a comma and a space, then the state. When
        /// either part is null, only the separator and the other part remain.
        /// </summary>
        public string Location
        {
            get
            {
                return this.location;
            }

            set
            {
                if (this.location == value)
                {
                    return;
                }

                this.location = value;
                this.OnPropertyChanged(nameof(Location));
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                if (this.description == value)
                {
                    return;
                }

                this.description = value;
                this.OnPropertyChanged(nameof(Description));
            }
        }

        public ImageSource Photo
        {
            get
            {
                return this.photo;
            }

            set
            {
                if (this.photo == value)
                {
                    return;
                }
                this.photo = value;
                this.OnPropertyChanged(nameof(Photo));
            }
        }

        /// <summary>
        /// Comparing nullable decimals treats two nulls as equal and null as different from 0, so a
        /// change from no coordinate to 0 still raises PropertyChanged.
        /// </summary>
        public decimal? Latitude
        {
            get
            {
                return this.latitude;
            }

            set
            {
                if (this.latitude == value)
                {
                    return;
                }

                this.latitude = value;
                this.OnPropertyChanged(nameof(Latitude));
            }
        }

        public decimal? Longitude
        {
            get
            {
                return this.longitude;
            }

            set
            {
                if (this.longitude == value)
                {
                    return;
                }

                this.longitude = value;
                this.OnPropertyChanged(nameof(Longitude));
            }
        }

        public bool IsFriend
        {
            get
            {
                return this.isFriend;
            }

            set
            {
                if (this.isFriend == value)
                {
                    return;
                }

                this.isFriend = value;
                this.OnPropertyChanged(nameof(IsFriend));
            }
        }

        public bool IsAcknowledgedCountVisible
        {
            get
            {
                return this.isAcknowledgedCountVisible;
            }

            set
            {
                if (this.isAcknowledgedCountVisible == value)
                {
                    return;
                }

                this.isAcknowledgedCountVisible = value;
                this.OnPropertyChanged(nameof(IsAcknowledgedCountVisible));
            }
        }

        public bool AddCheersEnabled
        {
            get
            {
                return this.addCheersEnabled;
            }

            set
            {
                if (this.addCheersEnabled == value)
                {
                    return;
                }

                this.addCheersEnabled = value;
                this.OnPropertyChanged(nameof(AddCheersEnabled));
            }
        }

        public bool AddBuddyEnabled
        {
            get
            {
                return this.addBuddyEnabled;
            }

            set
            {
                if (this.addBuddyEnabled == value)
                {
                    return;
                }

                this.addBuddyEnabled = value;
                this.OnPropertyChanged(nameof(AddBuddyEnabled));
            }
        }

        public bool IsAcknowledged
        {
            get
            {
                return this.isAcknowledged;
            }

            set
            {
                if (this.isAcknowledged == value)
                {
                    return;
                }

                this.isAcknowledged = value;
                this.OnPropertyChanged(nameof(IsAcknowledged));
            }
        }

        /// <summary>
        /// Changed only by a full reload in GetPhoto and by the single steps up or down in the
        /// cheer handler. For example, 4 becomes 5 after a successful cheer and returns to 4 after
        /// a successful removal.
        /// </summary>
        public int AcknowledgeCount
        {
            get
            {
                return this.acknowledgeCount;
            }

            set
            {
                if (this.acknowledgeCount == value)
                {
                    return;
                }

                this.acknowledgeCount = value;
                this.OnPropertyChanged(nameof(AcknowledgeCount));
            }
        }

        public string CheersImage
        {
            get
            {
                return this.cheersImage;
            }

            set
            {
                if (this.cheersImage == value)
                {
                    return;
                }

                this.cheersImage = value;
                this.OnPropertyChanged(nameof(CheersImage));
            }
        }

        public string AddBuddyImage
        {
            get
            {
                return this.addBuddyImage;
            }

            set
            {
                if (this.addBuddyImage == value)
                {
                    return;
                }

                this.addBuddyImage = value;
                this.OnPropertyChanged(nameof(AddBuddyImage));
            }
        }

        public bool Star1Isvisible
        {
            get
            {
                return this.star1Isvisible;
            }

            set
            {
                if (this.star1Isvisible == value)
                {
                    return;
                }

                this.star1Isvisible = value;
                this.OnPropertyChanged(nameof(Star1Isvisible));
            }
        }

        public bool Star2Isvisible
        {
            get
            {
                return this.star2Isvisible;
            }

            set
            {
                if (this.star2Isvisible == value)
                {
                    return;
                }

                this.star2Isvisible = value;
                this.OnPropertyChanged(nameof(Star2Isvisible));
            }
        }

        public bool Star3Isvisible
        {
            get
            {
                return this.star3Isvisible;
            }

            set
            {
                if (this.star3Isvisible == value)
                {
                    return;
                }

                this.star3Isvisible = value;
                this.OnPropertyChanged(nameof(Star3Isvisible));
            }
        }

        public bool Star4Isvisible
        {
            get
            {
                return this.star4Isvisible;
            }

            set
            {
                if (this.star4Isvisible == value)
                {
                    return;
                }

                this.star4Isvisible = value;
                this.OnPropertyChanged(nameof(Star4Isvisible));
            }
        }

        public bool Star5Isvisible
        {
            get
            {
                return this.star5Isvisible;
            }

            set
            {
                if (this.star5Isvisible == value)
                {
                    return;
                }

                this.star5Isvisible = value;
                this.OnPropertyChanged(nameof(Star5Isvisible));
            }
        }

        public Command OpenMapCommand { get; }
        public Command InviteFriendCommand { get; }
        public Command AcknowledgePhotoCommand { get; }

        #endregion

        /// <summary>
        /// Each command runs an async lambda as a plain Action, so the Command does not await it.
        /// An exception thrown inside a handler does not reach the code that executed the command.
        /// Nothing disables a command while its request is in flight, so a second tap can start
        /// another request before the first has returned.
        /// </summary>
        public PostDetailViewModel()
        {
            OpenMapCommand = new Command<PostDetailViewModel>(async (PostDetailViewModel obj) => await OnOpenMapClicked(obj));
            InviteFriendCommand = new Command<PostDetailViewModel>(async (PostDetailViewModel obj) => await OnInviteFriendClicked(obj));
            AcknowledgePhotoCommand = new Command<PostDetailViewModel>(async (PostDetailViewModel obj) => await OnAcknowledgePhotoClicked(obj));
        }

        /// <summary>
        /// Toggles an invite for the post's author. The local state and image flip only when the
        /// server returns 200; a failure leaves them unchanged without a message.
        /// </summary>
        private async Task OnInviteFriendClicked(object obj)
        {
            // The Unknown status is overwritten by the server's reply before it is read, in either
            // branch.
            UserInviteModel userInviteModel = new UserInviteModel()
            {
                StatusCode = StaticValues.Unknown
            };

            // The status object is local, so the "No network connection" values set here are not
            // shown or returned anywhere.
            if (obj != null)
            {
                PostDetailViewModel postDetailViewModel = (PostDetailViewModel)obj;
                // The parameter's current IsInvited picks the request, and a success sets it to
                // the opposite value.
                if (postDetailViewModel.IsInvited == false)
                {
                    // UserId is the invitee, meaning the photo's owner. InviterUserId is the
                    // numeric identifier of the signed-in user, while UserName and CreateUser
                    // carry their login name.
                    userInviteModel = new UserInviteModel()
                    {
                        UserId = postDetailViewModel.UserId,
                        InviterUserId = App.UserIdentifier,
                        UserName = App.UserId,
                        CreateDate = DateTime.Now,
                        CreateUser = App.UserId
                    };

                    // The reply replaces the request object, and only its StatusCode is read
                    // afterwards.
                    userInviteModel = await DataAccessModel.AddUserInviteAsync(userInviteModel);
                    if (userInviteModel.StatusCode == StaticValues.Success)
                    {
                        postDetailViewModel.IsInvited = true;
                        // Records the befriended photo in a shared App field. The delete branch
                        // below leaves this field as it is.
                        App.FriendedPhotoId = postDetailViewModel.Id;
                        postDetailViewModel.AddBuddyImage = "addbuddyon.png";
                    }
                }
                else
                {
                    // Removing an invite needs only the invitee and inviter pair.
                    userInviteModel = new UserInviteModel()
                    {
                        UserId = postDetailViewModel.UserId,
                        InviterUserId = App.UserIdentifier
                    };

                    userInviteModel = await DataAccessModel.DeleteUserInviteAsync(userInviteModel);
                    if (userInviteModel.StatusCode == StaticValues.Success)
                    {
                        // Reset only after the delete succeeds. On failure the flag stays true, so
                        // the next tap tries the delete again.
                        postDetailViewModel.IsInvited = false;
                        postDetailViewModel.AddBuddyImage = "addbuddy.png";
                    }
                }
            }
            else
            {
                userInviteModel.StatusCode = 100;
                userInviteModel.StatusMessage = "No network connection";
            }
        }

        /// <summary>
        /// Toggles a cheer. The count is adjusted locally by one rather than re-read, so it can
        /// drift from the server if another user cheers meanwhile.
        /// </summary>
        private async Task OnAcknowledgePhotoClicked(object obj)
        {
            // As in the invite handler, the Unknown status is replaced by the server's reply
            // before it is checked.
            AcknowledgePhotoModel acknowledgePhotoModel = new AcknowledgePhotoModel()
            {
                StatusCode = StaticValues.Unknown
            };

            if (obj != null)
            {
                PostDetailViewModel postDetailViewModel = (PostDetailViewModel)obj;
                // The parameter's current IsAcknowledged decides between adding and deleting the
                // cheer.
                if (postDetailViewModel.IsAcknowledged == false)
                {
                    // TypeId is fixed at 1 for every cheer sent from here.
                    acknowledgePhotoModel = new AcknowledgePhotoModel()
                    {
                        UserId = App.UserIdentifier,
                        UserPhotoId = postDetailViewModel.Id,
                        TypeId = 1,
                        CreateDate = DateTime.Now,
                        CreateUser = App.UserId
                    };

                    acknowledgePhotoModel = await DataAccessModel.AddUserAcknowledgeAsync(acknowledgePhotoModel);

                    if (acknowledgePhotoModel.StatusCode == StaticValues.Success)
                    {
                        postDetailViewModel.IsAcknowledged = true;
                        // Records the cheered photo in a shared App field. A later removal in the
                        // branch below does not clear it.
                        App.AcknowledgedPhotoId = postDetailViewModel.Id;
                        // The counter moves by one only here and in the removal branch.
                        // IsAcknowledgedCountVisible is left unchanged by both.
                        postDetailViewModel.AcknowledgeCount++;
                        postDetailViewModel.CheersImage = "cheerson.png";
                    }
                }
                else
                {
                    // The removal request identifies the cheer only by user and photo. TypeId and
                    // the create fields are not sent.
                    acknowledgePhotoModel = new AcknowledgePhotoModel()
                    {
                        UserId = App.UserIdentifier,
                        UserPhotoId = postDetailViewModel.Id,
                        StatusCode = StaticValues.Unknown
                    };

                    // As with the add, only StatusCode is checked on the reply. Any other code
                    // leaves the flag, count and image unchanged.
                    acknowledgePhotoModel = await DataAccessModel.DeleteUserAcknowledgeAsync(acknowledgePhotoModel);

                    if (acknowledgePhotoModel.StatusCode == StaticValues.Success)
                    {
                        postDetailViewModel.IsAcknowledged = false;
                        postDetailViewModel.AcknowledgeCount--;
                        postDetailViewModel.CheersImage = "cheers.png";
                    }
                }
            }
        }

        /// <summary>
        /// The route carries only the photo id. The coordinates are handed over through
        /// App.Latitude and App.Longitude, which are set before the navigation starts.
        /// </summary>
        private async Task OnOpenMapClicked(object obj)
        {
            // With a null parameter a fresh view model is used, which sends coordinates 0,0 and
            // mapId=0.
            PostDetailViewModel postDetailViewModel = obj == null ? new PostDetailViewModel() : (PostDetailViewModel)obj;

            // Missing coordinates become 0 through GetValueOrDefault, so a photo without a
            // location centres the map at 0,0.
            App.Latitude = postDetailViewModel.Latitude.GetValueOrDefault();
            App.Longitude = postDetailViewModel.Longitude.GetValueOrDefault();

            // GoToAsync with a relative route such as "MapPage" needs that route to be registered
            // with Shell routing, and it pushes the page onto the current navigation stack.
            await Shell.Current.GoToAsync($"MapPage?mapId={postDetailViewModel.Id}");
        }

        /// <summary>
        /// Properties are updated only when photo bytes are returned. Otherwise the page keeps its
        /// previous or default values.
        /// </summary>
        public async Task GetPhoto(int id)
        {
            // The second argument is the signed-in user's id, and the IsAcknowledged, IsFriend and
            // IsInvited flags read below are taken from this reply. The reply must not be null,
            // because its Photo is read without a check.
            PhotoModel photoModel = await DataAccessModel.GetPhotoModelAsync(id, App.UserIdentifier);

            if (photoModel.Photo != null)
            {
                // FromStream takes a factory, so each time the image is loaded a new MemoryStream
                // is created over the same byte array. The lambda keeps photoModel reachable for
                // as long as the ImageSource lives.
                this.Photo = ImageSource.FromStream(() => new MemoryStream(photoModel.Photo));
                this.Handle = photoModel.Handle;
                this.Description = photoModel.Description;
                // A rating from 1 to 5 shows that many stars; for example, a rating of 3 shows
                // stars 1 to 3 and hides 4 and 5. Any other value, including 0 or 6, hides all
                // five.
                switch (photoModel.Rating)
                {
                    case 1:
                        this.Star1Isvisible = true;
                        this.Star2Isvisible = false;
                        this.Star3Isvisible = false;
                        this.Star4Isvisible = false;
                        this.Star5Isvisible = false;
                        break;
                    case 2:
                        this.Star1Isvisible = true;
                        this.Star2Isvisible = true;
                        this.Star3Isvisible = false;
                        this.Star4Isvisible = false;
                        this.Star5Isvisible= false;
                        break;
                    case 3:
                        this.Star1Isvisible = true;
                        this.Star2Isvisible = true;
                        this.Star3Isvisible = true;
                        this.Star4Isvisible = false;
                        this.Star5Isvisible= false;
                        break;
                    case 4:
                        this.Star1Isvisible = true;
                        this.Star2Isvisible = true;
                        this.Star3Isvisible = true;
                        this.Star4Isvisible = true;
                        this.Star5Isvisible = false;
                        break;
                    case 5:
                        this.Star1Isvisible = true;
                        this.Star2Isvisible = true;
                        this.Star3Isvisible = true;
                        this.Star4Isvisible = true;
                        this.Star5Isvisible = true;
                        break;
                    default:
                        this.Star1Isvisible = false;
                        this.Star2Isvisible = false;
                        this.Star3Isvisible = false;
                        this.Star4Isvisible = false;
                        this.Star5Isvisible = false;
                        break;
                }
                
                // The command handlers read Id and UserId from the view model. Until this point of
                // the first successful load they are 0.
                this.Id = photoModel.Id;
                this.UserId = photoModel.UserId;
                this.Latitude = photoModel.Latitude;
                this.Longitude = photoModel.Longitude;
                this.AcknowledgeCount = photoModel.AcknowledgeCount;
                // The cheer count is visible only while the current user has not cheered this
                // photo.
                this.IsAcknowledgedCountVisible = !photoModel.IsAcknowledged;
                // Sets the flag and, two lines below, the matching image from the same value, so
                // the cheer button's state and picture agree after each load.
                this.IsAcknowledged = photoModel.IsAcknowledged;
                this.IsFriend = photoModel.IsFriend;
                this.IsInvited = photoModel.IsInvited;
                // For example, IsAcknowledged true gives "cheerson.png", the same name the cheer
                // handler sets after a successful add.
                this.CheersImage = photoModel.IsAcknowledged == true ? "cheerson.png" : "cheers.png";
                this.AddBuddyImage = photoModel.IsInvited == true ? "addbuddyon.png" : "addbuddy.png";
                // Users cannot cheer their own photo.
                this.AddCheersEnabled = photoModel.UserId == App.UserIdentifier ? false : true;
                // The buddy button is disabled and hidden together for the user's own photo or
                // when the owner is already a friend.
                this.AddBuddyEnabled = photoModel.UserId == App.UserIdentifier || photoModel.IsFriend == true ? false : true;
                // For example, with App.UserIdentifier 7 and an owner with UserId 7, both buddy
                // flags are false whatever IsFriend says. For another owner with IsFriend false,
                // both are true.
                this.AddBuddyVisible = photoModel.UserId == App.UserIdentifier || photoModel.IsFriend == true ? false : true;

                // For example, Address "Riverside Park " with State "NY" gives "Riverside Park,
                // NY".
                this.Location = photoModel.Address?.Trim() + ", " + photoModel.State;

            }
        }
    }
}
