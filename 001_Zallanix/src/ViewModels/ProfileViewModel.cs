/*
 * Backs the signed-in user's own profile page. It shows the stored profile, lets the user pick a
 * new avatar, saves the text and photo to the web API, and pages the user's photos into a
 * three-column grid. GetUserInfo fills the fields from a supplied model or loads one for
 * App.UserIdentifier. OnProfilePhotoClicked keeps the picked image in the ProfilePhotoBytes and
 * PhotoName fields, and OnSaveClicked posts the text fields, updates App.UserModel and then calls
 * SavePhoto to upload those bytes. The photo list shares the _startId cursor and PhotoImages
 * across calls, while the other commands only navigate through Shell routes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Zallanix.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using VellaVex;
using Zallanix.Models;

namespace Zallanix.ViewModels
{
    public class ProfileViewModel : BaseViewModel
    {
        #region properties
        /// <summary>
        /// Only grows: each GetUserPhotos page is appended, and nothing here clears it.
        /// </summary>
        public ObservableCollection<PhotoImageViewModel> PhotoImages { get; set; }

        private int itemsThreshold;
        /// <summary>
        /// Bound as the remaining-items threshold; ItemsTresholdReached sets it to -1, which stops
        /// the event once a page brings nothing new.
        /// </summary>
        public int ItemsThreshold
        {
            get => itemsThreshold;
            set => SetProperty(ref itemsThreshold, value);
        }

        private int id;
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

        private string userId;
        public string UserId
        {
            get => userId;
            set
            {
                if (userId == value) { return; }

                userId = value;
                OnPropertyChanged(nameof(UserId));
            }
        }

        private string handle;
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

        private string userName;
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

        private string userDescription;
        public string UserDescription
        {
            get => userDescription;
            set
            {
                if (userDescription == value) { return; }

                userDescription = value;
                OnPropertyChanged(nameof(UserDescription));
            }
        }

        private byte[] profilePhotoBytes;
        /// <summary>
        /// Holds the bytes of a newly picked avatar and stays null until one is picked. Null tells
        /// OnSaveClicked and SavePhoto that there is nothing to upload.
        /// </summary>
        public byte[] ProfilePhotoBytes
        {
            get => profilePhotoBytes;
            set
            {
                if (profilePhotoBytes == value) { return; }

                profilePhotoBytes = value;
                OnPropertyChanged(nameof(ProfilePhotoBytes));
            }
        }

        private ImageSource profilePhoto;
        public ImageSource ProfilePhoto
        {
            get => profilePhoto;
            set
            {
                if (profilePhoto == value) { return; }

                profilePhoto = value;
                OnPropertyChanged(nameof(ProfilePhoto));
            }
        }

        private string photoName;
        /// <summary>
        /// Upload file name for the picked photo, built in OnProfilePhotoClicked and sent by
        /// SavePhoto.
        /// </summary>
        public string PhotoName
        {
            get => photoName;
            set
            {
                if (photoName == value) { return; }

                photoName = value;
                OnPropertyChanged(nameof(PhotoName));
            }
        }

        private int photoCollectionHeight;
        /// <summary>
        /// Height for the photo grid, 150 per row of three, recomputed after every page.
        /// </summary>
        public int PhotoCollectionHeight
        {
            get => photoCollectionHeight;
            set
            {
                if (photoCollectionHeight == value) { return; }

                photoCollectionHeight = value;
                OnPropertyChanged(nameof(PhotoCollectionHeight));
            }
        }
        #endregion properties

        #region commands
        public Command SaveCommand { get; }
        public Command ProfilePhotoCommand { get; }
        public Command UpdateProfileCommand { get; }
        public Command AddPhotoCommand { get; }
        public Command EventsCommand { get; }
        public Command RewardsCommand { get; }
        public Command SettingsCommand { get; }
        public Command FriendsCommand { get; }
        public Command AddFriendsCommand { get; }
        public Command ThreshHoldReachedCommand { get; }
        #endregion commands

        /// <summary>
        /// Id of the last photo received, passed as startId so the next request continues after it;
        /// 0 asks for the first page.
        /// </summary>
        private int _startId = 0;

        public ProfileViewModel()
        {
            // With a threshold of 1, the next page is requested when one item is left to scroll.
            ItemsThreshold = 1;
            SaveCommand = new Command(OnSaveClicked);
            ProfilePhotoCommand = new Command(OnProfilePhotoClicked);
            AddPhotoCommand = new Command(async () => await Shell.Current.GoToAsync("CameraPage"));
            ThreshHoldReachedCommand = new Command(async () => await ItemsTresholdReached());
            UpdateProfileCommand = new Command(async () => await Shell.Current.GoToAsync("UpdateProfilePage"));
            // Routes that begin with // switch to an absolute Shell location, while the others
            // push a page onto the current stack.
            EventsCommand = new Command(async () => await Shell.Current.GoToAsync("//EventsPage"));
            RewardsCommand = new Command(async () => await Shell.Current.GoToAsync("//RewardsPage"));
            SettingsCommand = new Command(async () =>  await Shell.Current.GoToAsync("SettingsPage"));
            FriendsCommand = new Command(async () => await Shell.Current.GoToAsync("FriendsPage"));
            AddFriendsCommand = new Command(async () => await Shell.Current.GoToAsync("AddFriendsPage"));
            PhotoImages = new ObservableCollection<PhotoImageViewModel>();
        }

        #region methods

        /// <summary>
        /// Same paging as the detail view, but for App.UserIdentifier. IsBusy keeps overlapping
        /// threshold events from starting a second request, and any exception ends the attempt
        /// quietly with the threshold left on for a retry.
        /// </summary>
        private async Task ItemsTresholdReached()
        {
            if (IsBusy) { return; }

            IsBusy = true;

            try
            {
                int count = PhotoImages.Count;
                await GetUserPhotos(App.UserIdentifier);
                // No new items after the request means the end was reached: 9 photos before and 9
                // after disable the threshold.
                if (PhotoImages.Count == count)
                {
                    ItemsThreshold = -1;
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Lets the user pick a full-size photo, and a cancelled pick (null) changes nothing. The
        /// preview factory calls GetStream on each load, and a separate GetStream call is copied
        /// into the byte array.
        /// </summary>
        private async void OnProfilePhotoClicked(object obj)
        {
            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                var mediaOptions = new PickMediaOptions()
                {
                    PhotoSize = PhotoSize.Full
                };

                var photo = await CrossMedia.Current.PickPhotoAsync(mediaOptions);
                if (photo != null)
                {
                    ProfilePhoto = ImageSource.FromStream(() =>
                    {
                        return photo.GetStream();
                    });

                    using (var memoryStream = new System.IO.MemoryStream())
                    {
                        var stream = photo.GetStream();
                        stream.CopyTo(memoryStream);
                        // Writes the backing fields directly, so no property change is raised for
                        // ProfilePhotoBytes or PhotoName; readers still get the new values through
                        // the getters.
                        profilePhotoBytes = memoryStream.ToArray();
                        stream.Dispose();
                    }

                    // Adds a time stamp so picks of the same file get distinct names: IMG_1.jpg
                    // picked at 14:05:09.1234 becomes IMG_1_1405091234.jpg.
                    photoName = System.IO.Path.GetFileNameWithoutExtension(photo.Path) + "_" + DateTime.Now.ToString("HHmmssffff") + System.IO.Path.GetExtension(photo.Path);
                }
            }
        }

        /// <summary>
        /// Posts the edited handle, name and description for App.UserIdentifier, then uploads any
        /// picked photo. Only the UpdateUserProfile reply decides success, and the photo result
        /// only changes the alert text. Without a connection it sets StatusCode 100 and
        /// StatusMessage and shows no alert.
        /// </summary>
        private async void OnSaveClicked(object obj)
        {
            var networkAccess = Connectivity.NetworkAccess;
            if ((networkAccess == NetworkAccess.Internet || networkAccess == NetworkAccess.Local) && App.SimulateDisconnected == false)
            {
                var userModel = new UserModel
                {
                    Id = App.UserIdentifier,
                    Handle = Handle,
                    UserName = UserName,
                    UserDescription = this.UserDescription
                };

                try
                {
                    using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                    {
                        var content = new StringContent(JsonConvert.SerializeObject(userModel), Encoding.UTF8, "application/json");
                        var response = await client.PostAsync(App.BaseApiUrl + "UpdateUserProfile", content);
                        // The reply replaces the model that was sent, and a null reply fails the
                        // null-conditional check below and is reported as not saved.
                        userModel = JsonConvert.DeserializeObject<UserModel>(await response.Content.ReadAsStringAsync());

                        if (userModel?.StatusCode == StaticValues.Success)
                        {
                            // Without a newly picked photo the cached one is kept.
                            userModel.Photo = ProfilePhotoBytes ?? App.UserModel.Photo;
                            // App.UserModel is replaced before the photo upload, so it already
                            // holds the new bytes even if that upload then fails.
                            App.UserModel = userModel;
                            // SavePhoto sets the StatusCode that the alert reads next, and it
                            // posts nothing when no photo was picked.
                            await SavePhoto();
                            await Application.Current.MainPage.DisplayAlert("Profile", ProfilePhotoBytes == null || StatusCode == StaticValues.Success ? "Profile saved!" : "Profile photo was not saved!!!", "ok");
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Profile", "Profile was not saved!!!", "ok");
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception, including one from SavePhoto after the profile text was
                    // stored, shows this failure alert.
                    await Application.Current.MainPage.DisplayAlert("Profile", "Profile was not saved!!!", "ok");
                }
            }
            else
            {
                StatusCode = 100;
                StatusMessage = "No network connection";
            }
        }

        /// <summary>
        /// Uploads ProfilePhotoBytes as the profile photo under PhotoName and copies the reply's
        /// status into StatusCode and StatusMessage. Nothing in this class clears
        /// ProfilePhotoBytes, so every later save posts the same photo again.
        /// </summary>
        private async Task SavePhoto()
        {
            var networkAccess = Connectivity.NetworkAccess;
            if ((networkAccess == NetworkAccess.Internet || networkAccess == NetworkAccess.Local) && App.SimulateDisconnected == false)
            {
                if (ProfilePhotoBytes != null)
                {
                    using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                    {
                        var photoModel = new PhotoModel
                        {
                            UserId = App.UserIdentifier,
                            FileName = PhotoName,
                            Photo = ProfilePhotoBytes,
                            IsProfilePhoto = true,
                            CreateDate = DateTime.Now,
                            CreateUser = App.UserId
                        };

                        var content = new StringContent(JsonConvert.SerializeObject(photoModel), Encoding.UTF8, "application/json");
                        var response = await client.PostAsync(App.BaseApiUrl + "UpdateProfilePhoto", content);
                        // If the reply deserializes to null, the next line throws, and
                        // OnSaveClicked catches the exception.
                        photoModel = JsonConvert.DeserializeObject<PhotoModel>(await response.Content.ReadAsStringAsync());
                        StatusCode = photoModel.StatusCode;
                        StatusMessage = photoModel.StatusMessage;
                    }
                }
            }
            else
            {
                StatusCode = 100;
                StatusMessage = "No network connection";
            }
        }
        
        /// <summary>
        /// Uses the given model when it has a non-zero Id; otherwise it loads one for
        /// App.UserIdentifier and caches it in App.UserModel only on Success. The fields are filled
        /// from the model either way, even after a failed load, and Id is not set here.
        /// </summary>
        public void GetUserInfo(UserModel userModel)
        {
            if (userModel == null || userModel.Id == 0)
            {
                userModel = DataAccessModel.GetUserModel(App.UserIdentifier);
                if (userModel.StatusCode == StaticValues.Success)
                {
                    App.UserModel = userModel;
                }
            }

            Handle = userModel.Handle;
            UserName = userModel.UserName;
            UserDescription = userModel.UserDescription;
            if (userModel.Photo == null || userModel.Photo.Length == 0)
            {
                ProfilePhoto = ImageSource.FromFile("userfillimage.png");
            }
            else
            {
                // A new MemoryStream is built on every load, so the image can be shown again from
                // the same bytes.
                ProfilePhoto = ImageSource.FromStream(() => new System.IO.MemoryStream(userModel.Photo));
            }
        }

        /// <summary>
        /// Replaces the avatar with the server copy for the given id. A status other than Success
        /// keeps the current image, and without a connection nothing is requested.
        /// </summary>
        public async Task GetProfilePhoto(int Id)
        {
            var networkAccess = Connectivity.NetworkAccess;
            if ((networkAccess == NetworkAccess.Internet || networkAccess == NetworkAccess.Local) && App.SimulateDisconnected == false)
            {
                using (var client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                {
                    var response = await client.GetAsync(String.Format("{0}GetProfilePhoto?userId={1}", App.BaseApiUrl, Id));
                    var resultsString = await response.Content.ReadAsStringAsync();
                    var photoModel = JsonConvert.DeserializeObject<PhotoModel>(resultsString);

                    if (photoModel.StatusCode == StaticValues.Success)
                    {
                        if (photoModel.Photo == null || photoModel.Photo.Length == 0)
                        {
                            ProfilePhoto = ImageSource.FromFile("userfillimage.png");
                        }
                        else
                        {
                            ProfilePhoto = ImageSource.FromStream(() => new System.IO.MemoryStream(photoModel.Photo));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the page after _startId, appends the photos that have bytes, moves the cursor to
        /// the last result and resizes the grid.
        /// </summary>
        public async Task GetUserPhotos(int userId)
        {
            // Zeroed before the request, so being offline or a thrown error leaves the grid height
            // at 0.
            PhotoCollectionHeight = 0;

            var networkAccess = Connectivity.NetworkAccess;
            if ((networkAccess == NetworkAccess.Internet || networkAccess == NetworkAccess.Local) && App.SimulateDisconnected == false)
            {
                using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                {
                    // GetStringAsync throws when the HTTP status is not a success, and the
                    // threshold handler swallows that.
                    var results = JsonConvert.DeserializeObject<List<PhotoModel>>(await client.GetStringAsync(String.Format("{0}GetUserPhotos?userId={1}&startId={2}", App.BaseApiUrl, userId, _startId)));
                    foreach(PhotoModel photoModel in results)
                    {
                        // Unlike the detail view, empty byte arrays are skipped too, not only null
                        // ones.
                        if (photoModel.Photo != null && photoModel.Photo.Length > 0)
                        {
                            PhotoImages.Add(new PhotoImageViewModel
                            {
                                Id = photoModel.Id,
                                Photo = ImageSource.FromStream(() => new System.IO.MemoryStream(photoModel.Photo))
                            });
                        }
                    }
                    
                    // The cursor follows the last entry returned even if it was skipped above; an
                    // empty page keeps the old cursor.
                    PhotoModel photoModelLast = results.LastOrDefault();
                    if (photoModelLast != null)
                    {
                        _startId = photoModelLast.Id;
                    }
                    
                    // Rounds the photo count up to rows of three: 4 photos give (4 + 2) / 3 = 2
                    // rows, so 300, and none give the 150 minimum.
                    int itemCount = (PhotoImages.Count + 2) / 3;
                    PhotoCollectionHeight = itemCount == 0 ? 150 : itemCount * 150;
                }
            }
        }
        #endregion methods
    }
}
