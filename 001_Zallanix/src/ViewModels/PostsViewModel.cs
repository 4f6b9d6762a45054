/*
 * Loads two photo feeds, friends' photos and recent photos, from a web API and turns each photo
 * into its own PostsViewModel row for binding. The same class also serves as the page-level model
 * that owns the two ObservableCollections and the commands that act on a tapped row, such as
 * opening the map, giving a cheer or opening the detail page. GetFriendsPhotos and GetRecentPhotos
 * share one _isLoading flag, so they must be awaited one after the other, as OnRefresh does. The
 * recent feed also gets advertisement rows mixed in. UpdatePostFromDetail copies changes made on
 * the detail page, which are passed through App static ids, back into the rows already loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using VellaVex;
using Xamarin.Essentials;
using Xamarin.Forms;
using Zallanix.Models;
using Zallanix.Helpers;

namespace Zallanix.ViewModels
{
    /// <summary>
    /// One type for both roles: the instance bound to the page uses the collections and commands,
    /// and each item in those collections uses only the per-post properties.
    /// </summary>
    public class PostsViewModel : BaseViewModel
    {
        /// <summary>
        /// Rows of the friends feed, filled by GetFriendsPhotos; OnRefresh empties it before
        /// reloading from startId 0.
        /// </summary>
        public ObservableCollection<PostsViewModel> FriendsPicsViewModels { get; set; }
        /// <summary>
        /// Rows of the recent feed, filled by GetRecentPhotos, including the advertisement rows
        /// placed after real photos.
        /// </summary>
        public ObservableCollection<PostsViewModel> RecentPicsViewModels { get; set; }
        /// <summary>
        /// Shared by GetFriendsPhotos and GetRecentPhotos; while either is running, a call to the
        /// other returns at once without loading anything.
        /// </summary>
        private bool _isLoading;

        /// <summary>
        /// Id sent with cheer add and delete requests; for photo rows it equals Id, and for
        /// advertisement rows it holds the advertisement's Id while Id stays 0.
        /// </summary>
        public int UserPhotoId { get; set; }
        /// <summary>
        /// Id of the last friends photo appended, updated once per added row; OnRefresh does not
        /// reset it.
        /// </summary>
        public int LastFriendPhotoId { get; set; }
        /// <summary>
        /// Id of the last real recent photo appended; advertisement rows never change it.
        /// </summary>
        public int LastRecentPhotoId { get; set; }

        bool isInvited;
        /// <summary>
        /// Every property below follows the same pattern: the setter returns early when the value
        /// is unchanged, so OnPropertyChanged is raised only on a real change.
        /// </summary>
        public bool IsInvited
        {
            get
            {
                return isInvited;
            }
            set
            {
                if (isInvited == value)
                    return;
                isInvited = value;
                OnPropertyChanged();
            }
        }

        bool addBuddyVisible;
        /// <summary>
        /// True in the recent feed only for other users who are not already friends; friends rows
        /// never set it.
        /// </summary>
        public bool AddBuddyVisible
        {
            get
            {
                return addBuddyVisible;
            }
            set
            {
                if (addBuddyVisible == value)
                    return;
                addBuddyVisible = value;
                OnPropertyChanged();
            }
        }
        bool isRefreshing;
        public bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }
            set
            {
                if (isRefreshing == value)
                    return;
                isRefreshing = value;
                OnPropertyChanged();
            }
        }
        string handle;
        public string Handle
        {
            get
            {
                return handle;
            }
            set
            {
                if (handle == value)
                    return;
                handle = value;
                OnPropertyChanged();
            }
        }
        string url;
        public string Url
        {
            get
            {
                return url;
            }
            set
            {
                if (url == value)
                    return;
                url = value;
                OnPropertyChanged();
            }
        }
        int id;
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                if (id == value)
                    return;
                id = value;
                OnPropertyChanged();
            }
        }
        int userId;
        public int UserId
        {
            get
            {
                return userId;
            }
            set
            {
                if (userId == value)
                    return;
                userId = value;
                OnPropertyChanged();
            }
        }

        bool isAdvertisement;
        /// <summary>
        /// Marks an advertisement row; OnPostDetailClicked opens Url in a browser for these instead
        /// of navigating to the detail page.
        /// </summary>
        public bool IsAdvertisement
        {
            get
            {
                return isAdvertisement;
            }
            set
            {
                if (isAdvertisement == value)
                    return;
                isAdvertisement = value;
                OnPropertyChanged();
            }
        }

        bool recentPicsVisible;
        public bool RecentPicsVisible
        {
            get
            {
                return recentPicsVisible;
            }
            set
            {
                if (recentPicsVisible == value)
                    return;
                recentPicsVisible = value;
                OnPropertyChanged();
            }
        }

        bool friendsPicsVisible;
        public bool FriendsPicsVisible
        {
            get
            {
                return friendsPicsVisible;
            }
            set
            {
                if (friendsPicsVisible == value)
                    return;
                friendsPicsVisible = value;
                OnPropertyChanged();
            }
        }

        bool descriptionTapEnabled;
        /// <summary>
        /// True only when Description is longer than 87 characters, meaning MoreDescription holds a
        /// shortened copy.
        /// </summary>
        public bool DescriptionTapEnabled
        {
            get
            {
                return descriptionTapEnabled;
            }
            set
            {
                if (descriptionTapEnabled == value)
                    return;
                descriptionTapEnabled = value;
                OnPropertyChanged();
            }
        }

        bool addCheersEnabled;
        public bool AddCheersEnabled
        {
            get
            {
                return addCheersEnabled;
            }
            set
            {
                if (addCheersEnabled == value)
                    return;
                addCheersEnabled = value;
                OnPropertyChanged();
            }
        }

        bool addBuddyEnabled;
        public bool AddBuddyEnabled
        {
            get
            {
                return addBuddyEnabled;
            }
            set
            {
                if (addBuddyEnabled == value)
                    return;
                addBuddyEnabled = value;
                OnPropertyChanged();
            }
        }

        bool isAcknowledged;
        public bool IsAcknowledged
        {
            get
            {
                return isAcknowledged;
            }
            set
            {
                if (isAcknowledged == value)
                    return;
                isAcknowledged = value;
                OnPropertyChanged();
            }
        }

        int acknowledgeCount;
        /// <summary>
        /// Adjusted locally by +1 or -1 after a successful cheer add or delete, and +1 by
        /// UpdatePostFromDetail, without reloading from the server.
        /// </summary>
        public int AcknowledgeCount
        {
            get
            {
                return acknowledgeCount;
            }
            set
            {
                if (acknowledgeCount == value)
                    return;
                acknowledgeCount = value;
                OnPropertyChanged();
            }
        }

        bool isAcknowledgedCountVisible;
        /// <summary>
        /// In the friends feed this is true only when the current user has not cheered the photo;
        /// in the recent feed it is true when the count is above zero.
        /// </summary>
        public bool IsAcknowledgedCountVisible
        {
            get
            {
                return isAcknowledgedCountVisible;
            }
            set
            {
                if (isAcknowledgedCountVisible == value)
                    return;
                isAcknowledgedCountVisible = value;
                OnPropertyChanged();
            }
        }

        private string cheersImage;
        /// <summary>
        /// Name of the image file, "cheerson.png" when cheered and "cheers.png" otherwise, kept in
        /// step with IsAcknowledged by every method that changes it.
        /// </summary>
        public string CheersImage
        {
            get
            {
                return cheersImage;
            }
            set
            {
                if (cheersImage == value)
                    return;
                cheersImage = value;
                OnPropertyChanged();
            }
        }
        private string addBuddyImage;
        public string AddBuddyImage
        {
            get
            {
                return addBuddyImage;
            }
            set
            {
                if (addBuddyImage == value)
                    return;
                addBuddyImage = value;
                OnPropertyChanged();
            }
        }

        private bool star1Isvisible;
        /// <summary>
        /// Star1Isvisible to Star5Isvisible are filled from the photo's Rating: a rating of n turns
        /// on stars 1 to n, and any rating outside 1 to 5 leaves all five off.
        /// </summary>
        public bool Star1Isvisible
        {
            get
            {
                return star1Isvisible;
            }
            set
            {
                if (star1Isvisible == value)
                    return;
                star1Isvisible = value;
                OnPropertyChanged();
            }
        }

        private bool star2Isvisible;
        public bool Star2Isvisible
        {
            get
            {
                return star2Isvisible;
            }
            set
            {
                if (star2Isvisible == value)
                    return;
                star2Isvisible = value;
                OnPropertyChanged();
            }
        }

        private bool star3Isvisible;
        public bool Star3Isvisible
        {
            get
            {
                return star3Isvisible;
            }
            set
            {
                if (star3Isvisible == value)
                    return;
                star3Isvisible = value;
                OnPropertyChanged();
            }
        }

        private bool star4Isvisible;
        public bool Star4Isvisible
        {
            get
            {
                return star4Isvisible;
            }
            set
            {
                if (star4Isvisible == value)
                    return;
                star4Isvisible = value;
                OnPropertyChanged();
            }
        }

        private bool star5Isvisible;
        public bool Star5Isvisible
        {
            get
            {
                return star5Isvisible;
            }
            set
            {
                if (star5Isvisible == value)
                    return;
                star5Isvisible = value;
                OnPropertyChanged();
            }
        }
        private int imageHeight;
        /// <summary>
        /// Row layout sizes: photo rows use 350 image, 50 navbar, 40 ratings bar and 50
        /// description; advertisement rows use 70 image and 0 navbar and description.
        /// </summary>
        public int ImageHeight
        {
            get
            {
                return imageHeight;
            }
            set
            {
                if (imageHeight == value)
                    return;
                imageHeight = value;
                OnPropertyChanged();
            }
        }

        private int descriptionHeight;
        public int DescriptionHeight
        {
            get
            {
                return descriptionHeight;
            }
            set
            {
                if (descriptionHeight == value)
                    return;
                descriptionHeight = value;
                OnPropertyChanged();
            }
        }
        private int navbarHeight;
        public int NavbarHeight
        {
            get
            {
                return navbarHeight;
            }
            set
            {
                if (navbarHeight == value)
                    return;
                navbarHeight = value;
                OnPropertyChanged();
            }
        }

        private int ratingsBarHeight;
        public int RatingsBarHeight
        {
            get
            {
                return ratingsBarHeight;
            }
            set
            {
                if (ratingsBarHeight == value)
                    return;
                ratingsBarHeight = value;
                OnPropertyChanged();
            }
        }
        private bool displayNavbar;
        public bool DisplayNavbar
        {
            get
            {
                return displayNavbar;
            }
            set
            {
                if (displayNavbar == value)
                    return;
                displayNavbar = value;
                OnPropertyChanged();
            }
        }

        private bool isFriend;
        public bool IsFriend
        {
            get
            {
                return isFriend;
            }
            set
            {
                if (isFriend == value)
                    return;
                isFriend = value;
                OnPropertyChanged();
            }
        }
        private decimal? latitude;
        /// <summary>
        /// Null when the photo has no location; OnOpenMapClicked turns null into 0 through
        /// GetValueOrDefault.
        /// </summary>
        public decimal? Latitude
        {
            get
            {
                return latitude;
            }
            set
            {
                if (latitude == value)
                    return;
                latitude = value;
                OnPropertyChanged();
            }
        }
        private decimal? longitude;
        public decimal? Longitude
        {
            get
            {
                return longitude;
            }
            set
            {
                if (longitude == value)
                    return;
                longitude = value;
                OnPropertyChanged();
            }
        }
        private byte[] photoBytes;
        /// <summary>
        /// The setter compares array references, so setting a different array with the same bytes
        /// still raises a change.
        /// </summary>
        public byte[] PhotoBytes
        {
            get
            {
                return photoBytes;
            }
            set
            {
                if (photoBytes == value)
                    return;
                photoBytes = value;
                OnPropertyChanged();
            }
        }

        private ImageSource photo;
        /// <summary>
        /// The fetch methods build this from a byte array through ImageSource.FromStream.
        /// </summary>
        public ImageSource Photo
        {
            get
            {
                return photo;
            }
            set
            {
                if (photo == value)
                    return;
                photo = value;
                OnPropertyChanged();
            }
        }

        private string userName;
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                if (userName == value)
                    return;
                userName = value;
                OnPropertyChanged();
            }
        }

        private string description;
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                if (description == value)
                    return;
                description = value;
                OnPropertyChanged();
            }
        }

        private string moreDescription;
        /// <summary>
        /// The first 87 characters of Description followed by "....", or the whole Description when
        /// it is 87 characters or shorter.
        /// </summary>
        public string MoreDescription
        {
            get
            {
                return moreDescription;
            }
            set
            {
                if (moreDescription == value)
                    return;
                moreDescription = value;
                OnPropertyChanged();
            }
        }

        public Command AddPhotoCommand { get; }
        public Command ProfileCommand { get; }
        public Command OpenMapCommand { get; }
        public Command InviteFriendCommand { get; }
        public Command AcknowledgePhotoCommand { get; }
        public Command PostDetailCommand { get; }
        public Command RefreshCommand { get; }

        /// <summary>
        /// Sets up commands and creates both collections empty; nothing is loaded until
        /// GetFriendsPhotos, GetRecentPhotos or RefreshCommand runs.
        /// </summary>
        public PostsViewModel()
        {
            // Navigation by Shell route name; these two commands take no parameter.
            AddPhotoCommand = new Command(async () => await Shell.Current.GoToAsync("CameraPage"));
            ProfileCommand = new Command(async () => await Shell.Current.GoToAsync("ProfilePage"));
            // Command<PostsViewModel> derives from Command, so it fits the Command property; the
            // parameter is the row that was tapped.
            OpenMapCommand = new Command<PostsViewModel>(async (obj) =>
            {
                await OnOpenMapClicked(obj);
            });
            AcknowledgePhotoCommand = new Command<PostsViewModel>(async (obj) =>
            {
                await OnAcknowledgePhotoClicked(obj);
            });
            PostDetailCommand = new Command<PostsViewModel>(async (obj) =>
            {
                await OnPostDetailClicked(obj);
            });
            // The parameter is passed on to OnRefresh, which ignores it.
            RefreshCommand = new Command(async (obj) =>
            {

                await OnRefresh(obj);
            });

            FriendsPicsViewModels = new ObservableCollection<PostsViewModel>();
            RecentPicsViewModels = new ObservableCollection<PostsViewModel>();
        }

        /// <summary>
        /// Clears both feeds and reloads their first pages for the current user; the two loads are
        /// awaited in turn because they share _isLoading, and starting them together would make the
        /// second return without loading.
        /// </summary>
        private async Task OnRefresh(object obj)
        {
            IsRefreshing = true;
            FriendsPicsViewModels.Clear();
            RecentPicsViewModels.Clear();
            await GetFriendsPhotos(App.UserIdentifier, 0);
            await GetRecentPhotos(App.UserIdentifier, 0);
            IsRefreshing = false;
        }

        /// <summary>
        /// Handles a tap on a row: advertisements open their Url in the system browser, and photos
        /// open the detail page with the row Id as mapId. A null parameter does nothing.
        /// </summary>
        private async Task OnPostDetailClicked(object obj)
        {
            if (obj != null)
            {
                var postVM = (PostsViewModel)obj;
                if (postVM.isAdvertisement)
                {
                    try
                    {
                        // If the browser cannot be opened, the exception is caught and a simple
                        // alert is shown instead.
                        await Browser.OpenAsync(postVM.Url, BrowserLaunchMode.SystemPreferred);
                    }
                    catch (Exception)
                    {
                        await Application.Current.MainPage.DisplayAlert("Browser", "An error occurred opening browser.", "ok");
                    }
                }
                else
                {
                    // Photo rows pass their Id as the mapId query value to the detail page.
                    await Shell.Current.GoToAsync($"PostDetailPage?mapId={postVM.Id}");
                }

            }
        }

        /// <summary>
        /// Toggles the current user's cheer on a row: when it is not cheered it sends an add
        /// request, and otherwise a delete request. The row changes only when the server answers
        /// with StaticValues.Success, so on any other status the count and image stay as they were.
        /// Example: a row with count 4 that is not cheered and gets a Success reply becomes
        /// cheered, with count 5 and "cheerson.png".
        /// </summary>
        private async Task OnAcknowledgePhotoClicked(object obj)
        {
            if (obj != null)
            {
                var postVM = (PostsViewModel)obj;
                if (!postVM.isAcknowledged)
                {
                    // The add request records App.UserIdentifier as the user and App.UserId as
                    // CreateUser, with TypeId 1 and the local time.
                    if ((await DataAccessModel.AddUserAcknowledgeAsync(new AcknowledgePhotoModel()
                    {
                        UserId = App.UserIdentifier,
                        UserPhotoId = postVM.UserPhotoId,
                        TypeId = 1,
                        CreateDate = DateTime.Now,
                        CreateUser = App.UserId
                    })).StatusCode == StaticValues.Success)
                    {
                        // Sets the backing field directly rather than the IsAcknowledged property.
                        postVM.isAcknowledged = true;
                        postVM.AcknowledgeCount += 1;
                        postVM.CheersImage = "cheerson.png";
                    }
                }
                else
                {
                    // The delete request names the cheer by user and photo, and its StatusCode
                    // starts as StaticValues.Unknown.
                    if ((await DataAccessModel.DeleteUserAcknowledgeAsync(new AcknowledgePhotoModel()
                    {
                        UserId = App.UserIdentifier,
                        UserPhotoId = postVM.UserPhotoId,
                        StatusCode = StaticValues.Unknown
                    })).StatusCode == StaticValues.Success)
                    {
                        postVM.isAcknowledged = false;
                        postVM.AcknowledgeCount -= 1;
                        postVM.CheersImage = "cheers.png";
                    }
                }

            }

        }

        /// <summary>
        /// Copies the row's coordinates into App.Latitude and App.Longitude, then navigates to the
        /// map page with the row Id. A null parameter uses a new empty row, so the map opens with
        /// Id 0 at coordinates 0, 0.
        /// </summary>
        private async Task OnOpenMapClicked(object obj)
        {
            var postVM = obj == null ? new PostsViewModel() : (PostsViewModel)obj;
            // The coordinates go through App statics and must be set before navigation so the map
            // page can read them.
            App.Latitude = postVM.Latitude.GetValueOrDefault();
            App.Longitude = postVM.Longitude.GetValueOrDefault();
            await Shell.Current.GoToAsync($"MapPage?mapId={postVM.Id}");
        }

        /// <summary>
        /// Fetches one page of friends' photos for UserId, starting at startId, and appends one row
        /// per photo that has image bytes; photos with a null Photo are skipped. When the device
        /// has neither Internet nor Local network access, or App.SimulateDisconnected is set, it
        /// returns with nothing added. Any exception is written to the console and ends the load,
        /// and rows added before it stay in the list.
        /// </summary>
        public async Task GetFriendsPhotos(int UserId, int startId)
        {
            // Returns at once while either feed is still loading.
            if (_isLoading)
                return;

            try
            {
                _isLoading = true;
                var current = Connectivity.NetworkAccess;
                if ((current == NetworkAccess.Internet
                || current == NetworkAccess.Local) && !App.SimulateDisconnected)
                {
                    // The client is built with the admin credentials from App and is disposed when
                    // the block ends.
                    using(var client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                    {
                        // pageSize comes from App.PageSize, and thumbnailOnly=false asks for full
                        // images.
                        var response = await client.GetStringAsync($"{App.BaseApiUrl}GetFriendsPhotos?userId={UserId}&startId={startId}&pageSize={App.PageSize}&thumbnailOnly=false");
                        var friendsPhotoModel = JsonConvert.DeserializeObject<List<PhotoModel>>(response);
                        foreach (var item in friendsPhotoModel)
                        {
                            if (item.Photo != null)
                            {
                                bool star1 = false, star2 = false, star3 = false, star4 = false, star5 = false;
                                // Rating n turns on stars 1 to n; for example a rating of 3 sets
                                // star1 to star3 and leaves star4 and star5 off.
                                switch (item.Rating)
                                {
                                    case 1:
                                        star1 = true;
                                        break;
                                    case 2:
                                        star1 = true;
                                        star2 = true;
                                        break;
                                    case 3:
                                        star1 = true;
                                        star2 = true;
                                        star3 = true;
                                        break;
                                    case 4:
                                        star1 = true;
                                        star2 = true;
                                        star3 = true;
                                        star4 = true;
                                        break;
                                    case 5:
                                        star1 = true;
                                        star2 = true;
                                        star3 = true;
                                        star4 = true;
                                        star5 = true;
                                        break;
                                }

                                var moreDesc = item.Description;
                                // A null Description throws here, and the catch below ends the
                                // whole load. Example: a 100-character description becomes its
                                // first 87 characters plus "....", which is 91 characters, and
                                // DescriptionTapEnabled becomes true.
                                if (item.Description.Length > 87)
                                    moreDesc = item.Description.Substring(0, 87) + "....";

                                // IsFriend is always true in this feed, and cheering and adding a
                                // buddy are turned off on the current user's own photos.
                                FriendsPicsViewModels.Add(new PostsViewModel()
                                {
                                    Id = item.Id,
                                    UserPhotoId = item.Id,
                                    UserId = item.UserId,
                                    Description = item.Description,
                                    MoreDescription = moreDesc,
                                    DescriptionTapEnabled = item.Description.Length > 87 ? true : false,
                                    DisplayNavbar = true,
                                    NavbarHeight = 50,
                                    RatingsBarHeight = 40,
                                    ImageHeight = 350,
                                    DescriptionHeight = 50,
                                    Photo = ImageSource.FromStream(() => new MemoryStream(item.Photo)),
                                    UserName = item.UserName,
                                    Handle = item.Handle,
                                    Latitude = item.Latitude,
                                    Longitude = item.Longitude,
                                    IsFriend = true,
                                    AcknowledgeCount = item.AcknowledgeCount,
                                    IsAcknowledgedCountVisible = item.IsAcknowledged ? false : true,
                                    IsAcknowledged = item.IsAcknowledged,
                                    IsAdvertisement = false,
                                    CheersImage = item.IsAcknowledged ? "cheerson.png" : "cheers.png",
                                    AddBuddyImage = item.IsFriend ? "addbuddyon.png" : "addbuddy.png",
                                    AddCheersEnabled = item.UserId == App.UserIdentifier ? false : true,
                                    AddBuddyEnabled = item.UserId == App.UserIdentifier ? false : true,
                                    Star1Isvisible = star1,
                                    Star2Isvisible = star2,
                                    Star3Isvisible = star3,
                                    Star4Isvisible = star4,
                                    Star5Isvisible = star5
                                });
                                // Only photo rows update this; it holds the Id of the last row
                                // appended.
                                LastFriendPhotoId = item.Id;
                            }
                        };
                    }

                }

                // Also cleared in finally, so the flag is released on every path, including after
                // an exception.
                _isLoading = false;
            }
            catch (Exception ex)
            {
                // The error is only logged; the caller gets no exception, and the feed keeps the
                // rows added before the failure.
                Console.WriteLine(ex.Message);
            }
            finally
            {
                _isLoading = false;
            }
        }

        /// <summary>
        /// Fetches one page of recent photos for UserId starting at startId and appends a row for
        /// each photo with image bytes, placing advertisement rows after some of them. It uses the
        /// same connectivity check, client and _isLoading guard as GetFriendsPhotos, and any
        /// exception is caught and dropped without logging.
        /// </summary>
        public async Task GetRecentPhotos(int UserId, int startId)
        {
            if (_isLoading)
                return;

            try
            {
                _isLoading = true;
                var current = Connectivity.NetworkAccess;
                if ((current == NetworkAccess.Internet
                || current == NetworkAccess.Local) && !App.SimulateDisconnected)
                {
                    using (var client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                    {

                        // Unlike the friends request, this one sends no thumbnailOnly value.
                        var response = await client.GetStringAsync($"{App.BaseApiUrl}GetRecentPhotos?userId={UserId}&startId={startId}&pageSize={App.PageSize}");
                        var recentPhotoModel = JsonConvert.DeserializeObject<List<PhotoModel>>(response);
                        // Counts only the real photo rows appended; it decides where
                        // advertisements go.
                        int counter = 0;
                        foreach (var item in recentPhotoModel)
                        {
                            if (item.Photo != null)
                            {
                                bool star1 = false, star2 = false, star3 = false, star4 = false, star5 = false;
                                switch (item.Rating)
                                {
                                    case 1:
                                        star1 = true;
                                        break;
                                    case 2:
                                        star1 = true;
                                        star2 = true;
                                        break;
                                    case 3:
                                        star1 = true;
                                        star2 = true;
                                        star3 = true;
                                        break;
                                    case 4:
                                        star1 = true;
                                        star2 = true;
                                        star3 = true;
                                        star4 = true;
                                        break;
                                    case 5:
                                        star1 = true;
                                        star2 = true;
                                        star3 = true;
                                        star4 = true;
                                        star5 = true;
                                        break;
                                }

                                var moreDesc = item.Description;
                                // Same 87-character cut as the friends feed; a null Description
                                // also throws here and ends the load.
                                if (moreDesc.Length > 87)
                                    moreDesc = item.Description.Substring(0, 87) + "....";

                                // Here the friendship state comes from the server: AddBuddyImage
                                // follows IsInvited, and adding a buddy is hidden and turned off
                                // for the user's own photos and for existing friends.
                                RecentPicsViewModels.Add(new PostsViewModel()
                                {
                                    Id = item.Id,
                                    UserPhotoId = item.Id,
                                    UserId = item.UserId,
                                    Description = item.Description,
                                    MoreDescription = moreDesc,
                                    DescriptionTapEnabled = item.Description.Length > 87 ? true : false,
                                    DisplayNavbar = true,
                                    NavbarHeight = 50,
                                    RatingsBarHeight = 40,
                                    ImageHeight = 350,
                                    DescriptionHeight = 50,
                                    IsFriend = item.IsFriend,
                                    IsInvited = item.IsInvited,
                                    AcknowledgeCount = item.AcknowledgeCount,
                                    IsAcknowledged = item.IsAcknowledged,
                                    IsAcknowledgedCountVisible = item.AcknowledgeCount > 0 ? true : false,
                                    Photo = ImageSource.FromStream(() => new MemoryStream(item.Photo)),
                                    UserName = item.UserName,
                                    Handle = item.Handle,
                                    Latitude = item.Latitude,
                                    Longitude = item.Longitude,
                                    CheersImage = item.IsAcknowledged ? "cheerson.png" : "cheers.png",
                                    AddBuddyImage = item.IsInvited ? "addbuddyon.png" : "addbuddy.png",
                                    AddCheersEnabled = item.UserId == App.UserIdentifier ? false : true,
                                    AddBuddyEnabled = item.UserId == App.UserIdentifier || item.IsFriend ? false : true,
                                    AddBuddyVisible = item.UserId == App.UserIdentifier || item.IsFriend ? false : true,
                                    IsAdvertisement = false,
                                    Star1Isvisible = star1,
                                    Star2Isvisible = star2,
                                    Star3Isvisible = star3,
                                    Star4Isvisible = star4,
                                    Star5Isvisible = star5
                                });
                                LastRecentPhotoId = item.Id;
                                counter++;
                                
                                // Only advertisements whose Location equals "rwpics", ignoring
                                // case, are used. After the counter-th photo, an ad is inserted
                                // when its Frequency is 1 or divides counter. Example: with
                                // Frequency 3, ads follow the 3rd, 6th and 9th photos. Frequency
                                // must be non-zero, because counter % 0 throws.
                                foreach (var ad in App.AdvertisementModels.Where(x => x.Location.ToLower() == "rwpics").ToList())
                                {
                                    if (ad.Frequency == 1 || (counter % ad.Frequency) == 0)
                                    {
                                        // Advertisement rows have only UserPhotoId, layout sizes,
                                        // image and Url set; Id stays 0 and they have no stars,
                                        // description or navbar.
                                        RecentPicsViewModels.Add(new PostsViewModel()
                                        {
                                            UserPhotoId = ad.Id,
                                            DisplayNavbar = false,
                                            NavbarHeight = 0,
                                            DescriptionHeight = 0,
                                            ImageHeight = 70,
                                            IsAdvertisement = true,
                                            Photo = ImageSource.FromStream(() => new MemoryStream(ad.Image)),
                                            Url = ad.Url
                                        });
                                    }
                                }

                            }
                        };
                    }

                }

                // As in GetFriendsPhotos, finally clears the flag again on every path.
                _isLoading = false;
            }
            catch (Exception)
            {
            }
            finally
            {
                _isLoading = false;
            }
        }

        /// <summary>
        /// Applies results from the detail page to the rows already loaded, so no reload is needed.
        /// App.FriendedPhotoId and App.AcknowledgedPhotoId use -1 to mean no change. A matching row
        /// is looked up by Id in both feeds, because the same photo can appear in each. Only the
        /// first match in each feed is changed.
        /// </summary>
        public void UpdatePostFromDetail()
        {
            if (App.FriendedPhotoId != -1)
            {
                var friendsPVM = FriendsPicsViewModels.Where(x => x.Id == App.FriendedPhotoId).FirstOrDefault();
                if (friendsPVM != null)
                {
                    // A new friend shows the "on" buddy image, and the button is turned off so the
                    // request cannot be sent twice.
                    friendsPVM.IsFriend = true;
                    friendsPVM.AddBuddyImage = "addbuddyon.png";
                    friendsPVM.AddBuddyEnabled = false;
                }

                var recentPVM = RecentPicsViewModels.Where(x => x.Id == App.FriendedPhotoId).FirstOrDefault();
                if (recentPVM != null)
                {
                    recentPVM.IsFriend = true;
                    recentPVM.AddBuddyImage = "addbuddyon.png";
                    recentPVM.AddBuddyEnabled = false;
                }
            }

            if (App.AcknowledgedPhotoId != -1)
            {
                var friendsPVM = FriendsPicsViewModels.Where(x => x.Id == App.AcknowledgedPhotoId).FirstOrDefault();
                if (friendsPVM != null)
                {
                    friendsPVM.IsAcknowledged = true;
                    friendsPVM.CheersImage = "cheerson.png";
                    // Adds one locally to match the cheer given on the detail page.
                    friendsPVM.AcknowledgeCount += 1;
                }

                var recentPVM = RecentPicsViewModels.Where(x => x.Id == App.AcknowledgedPhotoId).FirstOrDefault();
                if (recentPVM != null)
                {
                    recentPVM.IsAcknowledged = true;
                    recentPVM.CheersImage = "cheerson.png";
                    recentPVM.AcknowledgeCount += 1;

                }
            }

            // Both ids are reset to -1 at the end, so a second call does not add the same cheer
            // again.
            App.FriendedPhotoId = -1;
            App.AcknowledgedPhotoId = -1;
        }
    }
}
