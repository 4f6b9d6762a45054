/*
 * Loads another user's profile for display. GetUserInfo fills the text fields and Id from a user
 * model. GetProfilePhoto can replace the avatar from the web API, and GetUserPhotos pages that
 * user's photos into PhotoImages. Paging runs from the view's remaining-items threshold through
 * ThreshHoldReachedCommand, and its handler reuses Id, so GetUserInfo has to run first. The
 * _startId cursor and PhotoImages persist across calls and only grow, and every network call is
 * skipped without a connection or while App.SimulateDisconnected is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Zallanix.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using VellaVex;
using Zallanix.Models;

namespace Zallanix.ViewModels
{
    public class ProfileDetailViewModel : BaseViewModel
    {
        #region properties
        /// <summary>
        /// Grows page by page as GetUserPhotos appends to it; nothing in this class removes items.
        /// </summary>
        public ObservableCollection<PhotoImageViewModel> PhotoImages { get; set; }

        private int itemsThreshold;
        /// <summary>
        /// Bound as the view's remaining-items threshold: it starts at 1 and becomes -1 once a page
        /// adds nothing, and in Xamarin.Forms -1 stops the threshold event from firing.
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
        /// Height for the photo grid, recomputed by GetUserPhotos at 150 per row of three photos.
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
        public Command ThreshHoldReachedCommand { get; }
        public Command InviteCommand { get; }
        #endregion commands

        /// <summary>
        /// Paging cursor holding the Id of the last photo returned, sent as startId on the next
        /// request; it is 0 before the first page.
        /// </summary>
        private int _startId = 0;

        public ProfileDetailViewModel()
        {
            // A threshold of 1 asks for the next page when one item is left to scroll into view.
            ItemsThreshold = 1;
            ThreshHoldReachedCommand = new Command(async () => await ItemsTresholdReached());
            InviteCommand = new Command(async () => await Shell.Current.GoToAsync("InvitePage"));
            PhotoImages = new ObservableCollection<PhotoImageViewModel>();
        }

        #region methods
        /// <summary>
        /// Loads the next page for the user in Id and turns off further loads once a page adds no
        /// photos. IsBusy stops a second run from starting while a request is still in flight.
        /// Errors are swallowed and leave the threshold as it was, so a later scroll tries again.
        /// </summary>
        private async Task ItemsTresholdReached()
        {
            if (IsBusy) { return; }

            IsBusy = true;

            try
            {
                int count = PhotoImages.Count;
                await GetUserPhotos(Id);
                // The check compares counts rather than the response, so a page made up only of
                // photo-less entries also ends paging; for example, 12 photos before and after the
                // call set the threshold to -1.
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
        /// Copies the fetched user's fields into the bound properties only when the status is
        /// Success; otherwise every property keeps its earlier value. A missing or empty photo
        /// falls back to the bundled placeholder image.
        /// </summary>
        public void GetUserInfo(int userId)
        {
            var userModel = DataAccessModel.GetUserModel(userId);

            if (userModel.StatusCode == StaticValues.Success)
            {
                Id = userModel.Id;
                Handle = userModel.Handle;
                UserName = userModel.UserName;
                UserDescription = userModel.UserDescription;
                if (userModel.Photo == null || userModel.Photo.Length == 0)
                {
                    ProfilePhoto = ImageSource.FromFile("userfillimage.png");
                }
                else
                {
                    // The factory builds a fresh MemoryStream over the same bytes each time the
                    // image loads, so the source can be read more than once.
                    ProfilePhoto = ImageSource.FromStream(() => new System.IO.MemoryStream(userModel.Photo));
                }
            }
        }

        /// <summary>
        /// Fetches only the avatar, and the parameter, not the Id property, goes into the query. A
        /// status other than Success leaves ProfilePhoto unchanged, and nothing happens offline.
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
        /// Requests the page after _startId, appends the entries that carry photo bytes, moves the
        /// cursor forward and resizes the grid.
        /// </summary>
        public async Task GetUserPhotos(int userId)
        {
            // The height is reset first, so being offline or a failed request leaves it at 0 until
            // a page succeeds.
            PhotoCollectionHeight = 0;

            var networkAccess = Connectivity.NetworkAccess;
            if ((networkAccess == NetworkAccess.Internet || networkAccess == NetworkAccess.Local) && App.SimulateDisconnected == false)
            {
                using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                {
                    // GetStringAsync throws on an HTTP status that is not a success, and
                    // ItemsTresholdReached catches that.
                    var results = JsonConvert.DeserializeObject<List<PhotoModel>>(await client.GetStringAsync(String.Format("{0}GetUserPhotos?userId={1}&startId={2}", App.BaseApiUrl, userId, _startId)));
                    foreach (PhotoModel photoModel in results)
                    {
                        if (photoModel.Photo != null)
                        {
                            PhotoImages.Add(new PhotoImageViewModel
                            {
                                Id = photoModel.Id,
                                Photo = ImageSource.FromStream(() => new System.IO.MemoryStream(photoModel.Photo))
                            });
                        }
                    }

                    // The cursor takes the last result even when that entry had no photo and was
                    // skipped; an empty page leaves the cursor unchanged.
                    PhotoModel photoModelLast = results.LastOrDefault();
                    if (photoModelLast != null)
                    {
                        _startId = photoModelLast.Id;
                    }

                    // Rounds up to whole rows of three: 7 photos give (7 + 2) / 3 = 3 rows, so
                    // 450. Zero photos give 0 rows and the 150 minimum.
                    int itemCount = (PhotoImages.Count + 2) / 3;
                    PhotoCollectionHeight = itemCount == 0 ? 150 : itemCount * 150;
                }
            }
        }
        #endregion methods
    }
}
