/*
 * Backs a profile editing page. The constructor copies the signed-in user's stored fields from
 * App.UserModel into bindable properties and starts a background fetch of the profile photo.
 * ProfilePhotoCommand lets the user pick a new image, which replaces the preview and stages its
 * bytes and a unique file name. SaveCommand geocodes the address, posts the edited profile, and
 * only after the server reports success uploads the staged photo through SavePhoto. The
 * _PhotoUpdated flag ties these steps together: it stops the background fetch from overwriting a
 * freshly picked image and tells the save path whether a photo upload is due.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Plugin.Media;
using VellaVex;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json;
using Zallanix.Helpers;

namespace Zallanix.ViewModels
{
    public class UpdateProfileViewModel : BaseViewModel
    {
        private int id;
        private string userId;
        private string handle;
        private string userName;
        private string userDescription;
        private string address;
        private string city;
        private string state;
        private string zip;
        private decimal? latitude;
        private decimal? longitude;
        private ImageSource profilePhoto;
        private string photoName;
        /// <summary>
        /// Set only by OnProfilePhotoClicked and never cleared here, so once a photo is picked
        /// every later successful save in this instance posts the photo again.
        /// </summary>
        private bool _PhotoUpdated;
        /// <summary>
        /// Filled either by the photo fetch through the ProfilePhotoBytes property or by the picker
        /// writing this field directly; SavePhoto uploads whatever it holds.
        /// </summary>
        private byte[] profilePhotoBytes;


        public int Id
        {
            get { return id; }
            set
            {
                // Each setter returns early on an unchanged value so bindings get no redundant
                // PropertyChanged events.
                if (id == value)
                    return;

                id = value;
                OnPropertyChanged();
            }
        }

        public string UserId
        {
            get { return userId; }
            set
            {
                if (userId == value)
                    return;

                userId = value;
                OnPropertyChanged();
            }
        }

        public string Handle
        {
            get { return handle; }
            set
            {
                if (handle == value)
                    return;

                handle = value;
                OnPropertyChanged();
            }
        }

        public string UserName
        {
            get { return userName; }
            set
            {
                if (userName == value)
                    return;

                userName = value;
                OnPropertyChanged();
            }
        }

        public string UserDescription
        {
            get { return userDescription; }
            set
            {
                if (userDescription == value)
                    return;

                userDescription = value;
                OnPropertyChanged();
            }
        }

        public string Address
        {
            get { return address; }
            set
            {
                if (address == value)
                    return;

                address = value;
                OnPropertyChanged();
            }
        }

        public string City
        {
            get { return city; }
            set
            {
                if (city == value)
                    return;

                city = value;
                OnPropertyChanged();
            }
        }

        public string State
        {
            get { return state; }
            set
            {
                if (state == value)
                    return;

                state = value;
                OnPropertyChanged();
            }
        }

        public string Zip
        {
            get { return zip; }
            set
            {
                if (zip == value)
                    return;

                zip = value;
                OnPropertyChanged();
            }
        }

        public decimal? Latitude
        {
            get { return latitude; }
            set
            {
                if (latitude == value)
                    return;

                latitude = value;
                OnPropertyChanged();
            }
        }

        public decimal? Longitude
        {
            get { return longitude; }
            set
            {
                if (longitude == value)
                    return;

                longitude = value;
                OnPropertyChanged();
            }
        }

        public byte[] ProfilePhotoBytes
        {
            get { return profilePhotoBytes; }
            set
            {
                // Array equality here is by reference, so assigning a new array with the same
                // contents still raises PropertyChanged.
                if (profilePhotoBytes == value)
                    return;

                profilePhotoBytes = value;
                OnPropertyChanged();
            }
        }

        public ImageSource ProfilePhoto
        {
            get { return profilePhoto; }
            set
            {
                if (profilePhoto == value)
                    return;

                profilePhoto = value;
                OnPropertyChanged();
            }
        }

        public string PhotoName
        {
            get { return photoName; }
            set
            {
                if (photoName == value)
                    return;

                photoName = value;
                OnPropertyChanged();
            }
        }

        public Command SaveCommand { get; }
        public Command ProfilePhotoCommand { get; }

        public UpdateProfileViewModel()
        {
            SaveCommand = new Command(OnSaveClicked);
            ProfilePhotoCommand = new Command(OnProfilePhotoClicked);

            // Runs synchronously inside the constructor, so App.UserModel must already be set; its
            // members are read without a null check.
            GetUserInfo(App.UserModel);
        }

        private void GetUserInfo(UserModel userModel)
        {
            Handle = userModel.Handle;
            UserName = userModel.UserName;
            UserDescription = userModel.UserDescription;
            Address = userModel.Address;
            City = userModel.City;
            State = userModel.State;
            Zip = userModel.Zip;
            Latitude = userModel.Latitude;
            Longitude = userModel.Longitude;

            // Started but not awaited, so the constructor returns before the photo arrives and the
            // result reaches the page later through the property setters.
            GetProfilePhoto(App.UserIdentifier);
        }

        private async void GetProfilePhoto(int Id)
        {
            var current = Connectivity.NetworkAccess;
            // Offline, the method returns without touching ProfilePhoto, so it stays null unless a
            // photo has been picked.
            if ((current != NetworkAccess.Internet && current != NetworkAccess.Local) || App.SimulateDisconnected)
                return;

            using (HttpClient client = Helpers.HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
            {
                PhotoModel photoModel = null;
                try
                {
                    var response = await client.GetAsync(App.BaseApiUrl + "GetProfilePhoto?userId=" + Id);
                    var resultContent = await response.Content.ReadAsStringAsync();
                    photoModel = JsonConvert.DeserializeObject<PhotoModel>(resultContent);
                }
                catch (Exception)
                {
                    // An unreachable server leaves photoModel null, so the default image shows.
                }
                // A photo picked while the stored one was loading is kept.
                if (_PhotoUpdated)
                    return;

                // The null-conditional check sends a failed deserialization, a null body and a
                // non-success status alike to the default image.
                if (photoModel?.StatusCode == StaticValues.Success)
                {
                    ProfilePhotoBytes = photoModel.Photo;

                    if (photoModel.Photo != null && photoModel.Photo.Length > 0)
                        ProfilePhoto = ImageSource.FromStream(() => new MemoryStream(photoModel.Photo));
                    else
                        ProfilePhoto = ImageSource.FromFile("userfillimage.png");
                }
                else
                    ProfilePhoto = ImageSource.FromFile("userfillimage.png");
            }
        }

        async void OnProfilePhotoClicked(object obj)
        {
            // When picking is unsupported the command does nothing and leaves the current photo
            // and flag untouched.
            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                var pickMediaOptions = new Plugin.Media.Abstractions.PickMediaOptions();
                pickMediaOptions.PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium;
                pickMediaOptions.CompressionQuality = 50;
                pickMediaOptions.SaveMetaData = true;

                // Returns null when the user cancels, which leaves all state unchanged.
                var photo = await CrossMedia.Current.PickPhotoAsync(pickMediaOptions);
                if (photo != null)
                {
                    // The preview reads the picked file as stored, while the bytes below come from
                    // the rotated stream, so the uploaded image is the rotated one.
                    ProfilePhoto = ImageSource.FromStream(() =>
                    {
                        return photo.GetStream();
                    });

                    using (var memoryStream = new MemoryStream())
                    {
                        var streamRotatedForExternalStorage = photo.GetStreamWithImageRotatedForExternalStorage();
                        streamRotatedForExternalStorage.CopyTo(memoryStream);
                        // Writes the backing field, so no change notification is raised for the
                        // bytes; SavePhoto reads them through the property later.
                        profilePhotoBytes = memoryStream.ToArray();

                        streamRotatedForExternalStorage.Dispose();
                    }

                    // Appends the local time to keep names distinct, e.g. a path ending IMG_1.jpg
                    // picked at 14:05:09.1234 gives IMG_1_1405091234.jpg.
                    photoName = Path.GetFileNameWithoutExtension(photo.Path) + "_" + DateTime.Now.ToString("HHmmssffff") + Path.GetExtension(photo.Path);
                    _PhotoUpdated = true;
                }
            }
        }

        async void OnSaveClicked(object obj)
        {
            // Reset at the end of every path through this method, since all awaited calls sit
            // inside try blocks or guarded branches.
            IsBusy = true;
            var current = Connectivity.NetworkAccess;
            if ((current == NetworkAccess.Internet || current == NetworkAccess.Local) && !App.SimulateDisconnected)
            {
                // Geocoding needs address, city and state; a null Zip joins as an empty string,
                // leaving only a trailing space.
                if (!String.IsNullOrWhiteSpace(Address) && !String.IsNullOrWhiteSpace(City) && !String.IsNullOrWhiteSpace(State))
                {
                    try
                    {
                        var locations = await Geocoding.GetLocationsAsync(Address + " " + City + " " + State +  " " + Zip);
                        var location = locations?.FirstOrDefault();
                        // With no match the previous coordinates are kept, including those loaded
                        // from App.UserModel.
                        if (location != null)
                        {
                            Latitude = Convert.ToDecimal(location.Latitude);
                            Longitude = Convert.ToDecimal(location.Longitude);
                        }
                    }
                    catch (Exception)
                    {
                        // A geocoding failure clears both coordinates instead of keeping stale
                        // ones.
                        Latitude = null;
                        Longitude = null;
                    }
                }
                else
                {
                    // Without a full address the stored location is dropped, so the profile is
                    // saved with no coordinates.
                    Latitude = null;
                    Longitude = null;
                }

                // The profile is keyed by App.UserIdentifier, not by the Id property, which
                // nothing here sets.
                UserModel userModel = new UserModel
                {
                    Id = App.UserIdentifier,
                    Handle = Handle,
                    UserName = UserName,
                    UserDescription = UserDescription,
                    Address = Address,
                    City = City,
                    State = State,
                    Zip = Zip,
                    Latitude = Latitude,
                    Longitude = Longitude
                };

                try
                {
                    using (HttpClient client = Helpers.HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                    {
                        StringContent content = new StringContent(JsonConvert.SerializeObject(userModel), Encoding.UTF8, "application/json");
                        HttpResponseMessage response = await client.PostAsync(App.BaseApiUrl + "UpdateUserProfile", content);
                        var resultContent = await response.Content.ReadAsStringAsync();
                        // The server's reply replaces the local model, so on success App.UserModel
                        // below holds what the server returned.
                        userModel = JsonConvert.DeserializeObject<UserModel>(resultContent);

                        if (userModel?.StatusCode == StaticValues.Success)
                        {
                            // App user statics update
                            App.UserModel = userModel;

                            // The photo is uploaded only after the profile update succeeds, so a
                            // rejected profile never sends a photo.
                            if (_PhotoUpdated)
                                await SavePhoto();

                            // Without a new photo the message is always success; with one it
                            // depends on the StatusCode that SavePhoto just set.
                            await Application.Current.MainPage.DisplayAlert("Profile", !_PhotoUpdated || StatusCode == StaticValues.Success ? "Profile saved!" : "Profile photo was not saved!!!", "ok");
                        }
                        else
                            await Application.Current.MainPage.DisplayAlert("Profile", "Profile was not saved!!!", "ok");
                    }
                }
                catch (Exception)
                {
                    await Application.Current.MainPage.DisplayAlert("Profile", "Profile was not saved!!!", "ok");
                }
            }
            else
            {
                // Offline saves show no alert; the outcome is reported only through StatusCode and
                // StatusMessage.
                StatusCode = 100;
                StatusMessage = "No network connection";
            }
            IsBusy = false;
        }

        private async Task SavePhoto()
        {
            var current = Connectivity.NetworkAccess;
            if ((current == NetworkAccess.Internet || current == NetworkAccess.Local) && !App.SimulateDisconnected)
            {
                // With no bytes no request is made and StatusCode keeps its previous value, which
                // the alert in OnSaveClicked then reads.
                if (ProfilePhotoBytes != null)
                {
                    using (HttpClient client = Helpers.HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                    {
                        // FileName comes from the name staged when the photo was picked, and
                        // CreateDate is local device time.
                        PhotoModel photoModel = new PhotoModel
                        {
                            UserId = App.UserIdentifier,
                            FileName = photoName,
                            Photo = ProfilePhotoBytes,
                            IsProfilePhoto = true,
                            CreateDate = DateTime.Now,
                            CreateUser = App.UserId,
                        };

                        StringContent content = new StringContent(JsonConvert.SerializeObject(photoModel), Encoding.UTF8, "application/json");
                        HttpResponseMessage response = await client.PostAsync(App.BaseApiUrl + "UpdateProfilePhoto", content);
                        var resultContent = await response.Content.ReadAsStringAsync();
                        photoModel = JsonConvert.DeserializeObject<PhotoModel>(resultContent);

                        // Copying the reply's status onto the view model is how OnSaveClicked
                        // learns whether the upload succeeded.
                        StatusCode = photoModel.StatusCode;
                        StatusMessage = photoModel.StatusMessage;
                    }
                }
            }
            else
            {
                // Same offline status as OnSaveClicked, so the caller's alert reports the photo as
                // not saved.
                StatusCode = 100;
                StatusMessage = "No network connection";
            }
        }
    }
}
