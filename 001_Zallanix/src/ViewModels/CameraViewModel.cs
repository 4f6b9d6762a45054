/*
 * Backs a screen where the user takes or picks a photo, rates it with one to five stars, sets a
 * few options and posts it as JSON to a web API. The take and pick handlers run the same pipeline:
 * show a preview, read GPS tags from the EXIF data into Latitude and Longitude, copy the rotated
 * image into PhotoBytes, build a time-stamped PhotoName and set _photoPicked. The save handler
 * needs that flag to be set. It resolves coordinates, using the device location when either
 * coordinate is zero, and picks a reward code from the distance checkboxes. It then posts the
 * photo. On success it adds the returned points, navigates back and can share the photo to
 * Facebook. Bindable properties raise change notifications only when their value really changes.
 */
using Newtonsoft.Json;
using Plugin.FacebookClient;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Zallanix.Helpers;
using VellaVex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Zallanix.ViewModels
{
    /// <summary>
    /// View model for the photo screen; all state is held in instance fields, so each new instance
    /// starts with the placeholder image, a zero rating and five outline stars.
    /// </summary>
    public class CameraViewModel : BaseViewModel
    {
        /// <summary>
        /// Star rating sent as PhotoModel.Rating; it is 0 until a rating command runs, then 1 to 5.
        /// </summary>
        private short _rating;
        /// <summary>
        /// Rotated image bytes that are uploaded and shared to Facebook; null until a photo has
        /// been taken or picked.
        /// </summary>
        private byte[] photoBytes;
        private ImageSource photo;
        private string photoName;
        private string description;
        private bool zallaNixShirtYes;
        private bool zallaNixShirtNo;
        private bool delayPost;
        private string rating1ImageName;
        private string rating2ImageName;
        private string rating3ImageName;
        private string rating4ImageName;
        private string rating5ImageName;
        /// <summary>
        /// Coordinates read from the photo's EXIF; a zero in either one makes the save step use the
        /// device location for both.
        /// </summary>
        private decimal latitude;
        private decimal longitude;
        private bool shareToFacebook;
        private bool shareToInstagram;

        private bool personalRecord;

        /// <summary>
        /// The nine distance flags are independent, so several can be true; at save time the last
        /// checked one, in order from one mile to ultra marathon, sets the reward code.
        /// </summary>
        private bool checkBox1MileIsChecked;
        private bool checkBox5KIsChecked;
        private bool checkBox5MileIsChecked;
        private bool checkBox10KIsChecked;
        private bool checkBox10MileIsChecked;
        private bool checkBox15KIsChecked;
        private bool checkBoxHalfMarathonIsChecked;
        private bool checkBoxFullMarathonIsChecked;
        private bool checkBoxUltraMarathonIsChecked;

        /// <summary>
        /// Every setter below follows this pattern: return early when the value is unchanged so
        /// bindings get no redundant notification, otherwise store it and raise PropertyChanged
        /// with a literal name that must match the property name for the binding to update.
        /// </summary>
        public bool ShareToFacebook
        {
            set
            {
                if (shareToFacebook == value)
                    return;

                shareToFacebook = value;

                OnPropertyChanged("ShareToFacebook");
            }
            get { return shareToFacebook; }
        }

        public bool ShareToInstagram
        {
            set
            {
                if (shareToInstagram == value)
                    return;

                shareToInstagram = value;

                OnPropertyChanged("ShareToInstagram");
            }
            get { return shareToInstagram; }
        }

        public bool PersonalRecord
        {
            set
            {
                if (personalRecord == value)
                    return;

                personalRecord = value;

                OnPropertyChanged("PersonalRecord");
            }
            get
            {
                return personalRecord;
            }
        }

        public bool CheckBox1MileIsChecked
        {
            set
            {
                if (checkBox1MileIsChecked == value)
                    return;
                checkBox1MileIsChecked = value;
                OnPropertyChanged("CheckBox1MileIsChecked");
            }
            get
            {
                return checkBox1MileIsChecked;
            }
        }

        public bool CheckBox5KIsChecked
        {
            set
            {
                if (checkBox5KIsChecked == value)
                    return;
                checkBox5KIsChecked = value;
                OnPropertyChanged("CheckBox5KIsChecked");
            }
            get
            {
                return checkBox5KIsChecked;
            }
        }

        public bool CheckBox5MileIsChecked
        {
            set
            {
                if (checkBox5MileIsChecked == value)
                    return;
                checkBox5MileIsChecked = value;
                OnPropertyChanged("CheckBox5MileIsChecked");
            }
            get
            {
                return checkBox5MileIsChecked;
            }
        }

        public bool CheckBox10KIsChecked
        {
            set
            {
                if (checkBox10KIsChecked == value)
                    return;
                checkBox10KIsChecked = value;
                OnPropertyChanged("CheckBox10KIsChecked");
            }
            get
            {
                return checkBox10KIsChecked;
            }
        }

        public bool CheckBox10MileIsChecked
        {
            set
            {
                if (checkBox10MileIsChecked == value)
                    return;
                checkBox10MileIsChecked = value;
                OnPropertyChanged("CheckBox10MileIsChecked");
            }
            get
            {
                return checkBox10MileIsChecked;
            }
        }

        public bool CheckBox15KIsChecked
        {
            set
            {
                if (checkBox15KIsChecked == value)
                    return;
                checkBox15KIsChecked = value;
                OnPropertyChanged("CheckBox15KIsChecked");
            }
            get
            {
                return checkBox15KIsChecked;
            }
        }

        public bool CheckBoxHalfMarathonIsChecked
        {
            set
            {
                if (checkBoxHalfMarathonIsChecked == value)
                    return;
                checkBoxHalfMarathonIsChecked = value;
                OnPropertyChanged("CheckBoxHalfMarathonIsChecked");
            }
            get
            {
                return checkBoxHalfMarathonIsChecked;
            }
        }

        public bool CheckBoxFullMarathonIsChecked
        {
            set
            {
                if (checkBoxFullMarathonIsChecked == value)
                    return;
                checkBoxFullMarathonIsChecked = value;
                OnPropertyChanged("CheckBoxFullMarathonIsChecked");
            }
            get
            {
                return checkBoxFullMarathonIsChecked;
            }
        }

        public bool CheckBoxUltraMarathonIsChecked
        {
            set
            {
                if (checkBoxUltraMarathonIsChecked == value)
                    return;
                checkBoxUltraMarathonIsChecked = value;
                OnPropertyChanged("CheckBoxUltraMarathonIsChecked");
            }
            get
            {
                return checkBoxUltraMarathonIsChecked;
            }
        }

        public decimal Latitude
        {
            set
            {
                if (latitude == value)
                    return;

                latitude = value;

                OnPropertyChanged("Latitude");
            }
            get { return latitude; }
        }

        public decimal Longitude
        {
            set
            {
                if (longitude == value)
                    return;

                longitude = value;

                OnPropertyChanged("Longitude");
            }
            get { return longitude; }
        }

        public string Rating1ImageName
        {
            set
            {
                if (rating1ImageName == value)
                    return;

                rating1ImageName = value;

                OnPropertyChanged("Rating1ImageName");
            }
            get { return rating1ImageName; }
        }

        public string Rating2ImageName
        {
            set
            {
                if (rating2ImageName == value)
                    return;

                rating2ImageName = value;

                OnPropertyChanged("Rating2ImageName");
            }
            get { return rating2ImageName; }
        }

        public string Rating3ImageName
        {
            set
            {
                if (rating3ImageName == value)
                    return;

                rating3ImageName = value;

                OnPropertyChanged("Rating3ImageName");
            }
            get { return rating3ImageName; }
        }

        public string Rating4ImageName
        {
            set
            {
                if (rating4ImageName == value)
                    return;

                rating4ImageName = value;

                OnPropertyChanged("Rating4ImageName");
            }
            get { return rating4ImageName; }
        }

        public string Rating5ImageName
        {
            set
            {
                if (rating5ImageName == value)
                    return;

                rating5ImageName = value;

                OnPropertyChanged("Rating5ImageName");
            }
            get { return rating5ImageName; }
        }

        public bool ZallaNixShirtYes
        {
            set
            {
                if (zallaNixShirtYes == value)
                    return;

                zallaNixShirtYes = value;

                OnPropertyChanged("ZallaNixShirtYes");
            }
            get
            {
                return zallaNixShirtYes;
            }
        }

        public bool ZallaNixShirtNo
        {
            set
            {
                if (zallaNixShirtNo == value)
                    return;

                zallaNixShirtNo = value;

                OnPropertyChanged("ZallaNixShirtNo");
            }
            get { return zallaNixShirtNo; }
        }

        public bool DelayPost
        {
            set
            {
                if (delayPost == value)
                    return;

                delayPost = value;

                OnPropertyChanged("DelayPost");
            }
            get { return delayPost; }
        }

        #region Photo

        /// <summary>
        /// Arrays compare by reference, so assigning a new array with identical content still
        /// raises PhotoBytes.
        /// </summary>
        public byte[] PhotoBytes
        {
            set
            {
                if (photoBytes == value)
                    return;

                photoBytes = value;

                OnPropertyChanged("PhotoBytes");
            }
            get { return photoBytes; }
        }

        /// <summary>
        /// Bound image shown as the preview; it starts as the placeholder file set in the
        /// constructor.
        /// </summary>
        public ImageSource Photo
        {
            set
            {
                if (photo == value)
                    return;

                photo = value;

                OnPropertyChanged("Photo");
            }
            get { return photo; }
        }
        public string PhotoName
        {
            set
            {
                if (photoName == value)
                    return;

                photoName = value;

                OnPropertyChanged("PhotoName");
            }
            get { return photoName; }
        }
        #endregion
        public string Description
        {
            set
            {
                if (description == value)
                    return;

                description = value;

                OnPropertyChanged("Description");
            }
            get { return description; }
        }
        /// <summary>
        /// Gate for saving: set true once a photo is fully loaded and set false only by a
        /// successful post, so one photo is posted at most once.
        /// </summary>
        bool _photoPicked;
        /// <summary>
        /// Blocks a second post while one is awaiting the network; cleared in the save's finally
        /// block and again at the end of the save handler.
        /// </summary>
        bool _photoSaving;


        public Command TakePhotoCommand { get; }
        public Command PickPhotoCommand { get; }
        public Command SavePhotoCommand { get; }
        public Command Rating1Command { get; }
        public Command Rating2Command { get; }
        public Command Rating3Command { get; }
        public Command Rating4Command { get; }
        public Command Rating5Command { get; }
        public Command ZallaNixShirtInfoCommand { get; }
        public Command DelayPostInfoCommand { get; }

        #region constructor
        /// <summary>
        /// Wires each command to its handler and sets the placeholder image and five outline stars,
        /// so the screen shows an empty state before any photo or rating exists.
        /// </summary>
        public CameraViewModel()
        {
            _rating = 0;
            TakePhotoCommand = new Command(OnTakePhotoClicked);
            PickPhotoCommand = new Command(OnPickPhotoClicked);
            SavePhotoCommand = new Command(OnSavePhotoClicked);
            Rating1Command = new Command(OnRating1Clicked);
            Rating2Command = new Command(OnRating2Clicked);
            Rating3Command = new Command(OnRating3Clicked);
            Rating4Command = new Command(OnRating4Clicked);
            Rating5Command = new Command(OnRating5Clicked);
            ZallaNixShirtInfoCommand = new Command(OnZallaNixShirtInfoClicked);
            DelayPostInfoCommand = new Command(OnDelayPostInfoClicked);
            Photo = ImageSource.FromFile("missingimage.png");
            Rating1ImageName = "outlinestar.png";
            Rating2ImageName = "outlinestar.png";
            Rating3ImageName = "outlinestar.png";
            Rating4ImageName = "outlinestar.png";
            Rating5ImageName = "outlinestar.png";

        }
        #endregion

        /// <summary>
        /// Captures a new photo with the camera. Any exception shows a generic alert, and
        /// properties assigned before the failure keep their new values.
        /// </summary>
        private async void OnTakePhotoClicked(object obj)
        {
            try
            {
                // Both the camera hardware and photo capture must be reported as available;
                // otherwise only an error alert is shown.
                if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                {
                    // Checks first and requests only when permission is not already granted, so
                    // the system prompt appears only when needed; a denial after the request ends
                    // the handler with an alert.
                    var statusCamera = await Permissions.CheckStatusAsync<Permissions.Camera>();
                    if (statusCamera != PermissionStatus.Granted)
                        statusCamera = await Permissions.RequestAsync<Permissions.Camera>();

                    if (statusCamera != PermissionStatus.Granted)
                    {
                        await Application.Current.MainPage.DisplayAlert("Permission", "Permission not granted. Exiting.", "ok");
                        return;
                    }

                    // Medium size and 50 percent compression quality; SaveMetaData keeps the EXIF
                    // data so the GPS tags can be read below.
                    var photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { PhotoSize = PhotoSize.Medium, CompressionQuality = 50, SaveMetaData = true });

                    if (photo != null)
                    {
                        // The lambda opens a fresh stream each time the image source loads, so the
                        // preview does not share the stream used by the EXIF read.
                        Photo = ImageSource.FromStream(() => { return photo.GetStream(); });

                        // These stay 0 when the image has no readable GPS data; the save step
                        // treats zero as missing.
                        double lat = 0d;
                        double lon = 0d;

                        try
                        {
                            using (Stream filestream = photo.GetStream())
                            {
                                // ExifLib reads the tags from its own stream, which the using
                                // block disposes.
                                var exif = ExifLib.ExifReader.ReadJpeg(filestream);
                                if (exif != null)
                                {
                                    int latRef;
                                    // South and West give a negative sign; any other reference
                                    // value counts as positive.
                                    if (exif.GpsLatitudeRef == ExifLib.ExifGpsLatitudeRef.South)
                                        latRef = -1;
                                    else
                                        latRef = 1;

                                    int lonRef;
                                    if (exif.GpsLongitudeRef == ExifLib.ExifGpsLongitudeRef.West)
                                        lonRef = -1;
                                    else
                                        lonRef = 1;

                                    // Converts degrees, minutes and seconds to decimal degrees:
                                    // 40, 26, 46 with North gives 40 + 26/60 + 46/3600 ≈ 40.4461;
                                    // 79, 58, 56 with West gives about -79.9822.
                                    lat = ((exif.GpsLatitude[0] + exif.GpsLatitude[1] / 60 + exif.GpsLatitude[2] / 3600) * latRef);
                                    lon = ((exif.GpsLongitude[0] + exif.GpsLongitude[1] / 60 + exif.GpsLongitude[2] / 3600) * lonRef);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // possibly no lat long saved in the exif
                        }

                        // If the EXIF read threw, for example because the GPS tags are absent, lat
                        // and lon are still zero here, so both properties become zero and the save
                        // step falls back to the device location.
                        Latitude = Convert.ToDecimal(lat);
                        Longitude = Convert.ToDecimal(lon);

                        // The uploaded bytes come from the rotated stream, copied whole into
                        // memory, not from the preview stream.
                        using (var ms = new MemoryStream())
                        {
                            var stream = photo.GetStreamWithImageRotatedForExternalStorage();
                            stream.CopyTo(ms);
                            PhotoBytes = ms.ToArray();
                            stream.Dispose();
                        }
                        // Unique name: the original base name, an underscore, the current time as
                        // hours, minutes, seconds and four fractional digits, then the original
                        // extension; IMG_0012.jpg at 14:30:25.1234 becomes
                        // IMG_0012_1430251234.jpg.
                        PhotoName = Path.GetFileNameWithoutExtension(photo.Path) + "_" + DateTime.Now.ToString("HHmmssffff") + Path.GetExtension(photo.Path);

                        // Set only after PhotoBytes and PhotoName are both assigned for this
                        // photo.
                        _photoPicked = true;
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Camera not available or not supported.", "ok");
                }
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "An error has occurred.", "ok");
            }
        }
        /// <summary>
        /// Picks a photo from the gallery through the same pipeline as the camera handler. It
        /// checks storage-read permission before it checks picker support, and it shows the busy
        /// indicator while the picker is open.
        /// </summary>
        private async void OnPickPhotoClicked(object obj)
        {
            try
            {
                var statusFiles = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                if (statusFiles != PermissionStatus.Granted)
                    statusFiles = await Permissions.RequestAsync<Permissions.StorageRead>();

                if (statusFiles != PermissionStatus.Granted)
                {
                    await Application.Current.MainPage.DisplayAlert("Permission", "Permission not granted. Exiting.", "ok");
                    return;
                }
                if (CrossMedia.Current.IsPickPhotoSupported)
                {
                    // Set before the picker opens and cleared afterwards whether or not a photo
                    // was chosen; the catch block also clears it.
                    IsBusy = true;
                    PickMediaOptions options = new PickMediaOptions { PhotoSize = PhotoSize.Medium, CompressionQuality = 50, SaveMetaData = true };

                    // Null when the user cancels the picker; then only IsBusy is reset and the
                    // earlier photo state stays.
                    var photo = await CrossMedia.Current.PickPhotoAsync(options);

                    if (photo != null)
                    {
                        // Fresh stream per load, as in the camera handler, so the preview and the
                        // EXIF read do not share a stream.
                        Photo = ImageSource.FromStream(() => { return photo.GetStream(); });

                        double lat = 0d;
                        double lon = 0d;

                        try
                        {
                            using (Stream filestream = photo.GetStream())
                            {
                                var exif = ExifLib.ExifReader.ReadJpeg(filestream);
                                if (exif != null)
                                {
                                    int latRef;
                                    if (exif.GpsLatitudeRef == ExifLib.ExifGpsLatitudeRef.South)
                                        latRef = -1;
                                    else
                                        latRef = 1;

                                    int lonRef;
                                    if (exif.GpsLongitudeRef == ExifLib.ExifGpsLongitudeRef.West)
                                        lonRef = -1;
                                    else
                                        lonRef = 1;

                                    // Same degrees, minutes and seconds conversion and hemisphere
                                    // signs as in the camera handler.
                                    lat = ((exif.GpsLatitude[0] + exif.GpsLatitude[1] / 60 + exif.GpsLatitude[2] / 3600) * latRef);
                                    lon = ((exif.GpsLongitude[0] + exif.GpsLongitude[1] / 60 + exif.GpsLongitude[2] / 3600) * lonRef);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // possibly no lat long saved in the exif
                        }


                        // Zero here when no GPS data could be read, which the save step treats as
                        // missing.
                        Latitude = Convert.ToDecimal(lat);
                        Longitude = Convert.ToDecimal(lon);

                        using (var ms = new MemoryStream())
                        {
                            var stream = photo.GetStreamWithImageRotatedForExternalStorage();
                            stream.CopyTo(ms);
                            PhotoBytes = ms.ToArray();
                            stream.Dispose();
                        }
                        // Same time-stamped naming as the camera handler, so two picks of the same
                        // file get different names.
                        PhotoName = Path.GetFileNameWithoutExtension(photo.Path) + "_" + DateTime.Now.ToString("HHmmssffff") + Path.GetExtension(photo.Path);

                        _photoPicked = true;
                    }
                    IsBusy = false;
                }
                else
                {
                    // Reached when the plugin reports that picking is not supported, even though
                    // permission was granted.
                    await Application.Current.MainPage.DisplayAlert("Error", "Not Permitted.", "ok");
                }
            }
            catch (Exception)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("Error", "An error has occurred.", "ok");
            }
        }

        #region save
        /// <summary>
        /// Posts the current photo. The guards run in order: with no photo, or one already posted,
        /// an alert is shown; a save already in progress returns silently; then network access is
        /// checked.
        /// </summary>
        private async void OnSavePhotoClicked(object obj)
        {
            if (!_photoPicked)
            {
                await Application.Current.MainPage.DisplayAlert("Posting Alert", "Photo not picked or is already posted.", "ok");
                return;
            }
            if (_photoSaving)
                return;
            _photoSaving = true;

            var networkAccess = Connectivity.NetworkAccess;
            // Internet or Local access counts as connected; App.SimulateDisconnected forces the
            // no-network branch.
            if ((networkAccess == NetworkAccess.Internet || networkAccess == NetworkAccess.Local) & !App.SimulateDisconnected)
            {
                // When PhotoBytes is null, no request is made and no alert is shown; _photoSaving
                // is reset at the end of the method.
                if (PhotoBytes != null)
                {
                    IsBusy = true;

                    try
                    {
                        decimal? latitude = null;
                        decimal? longitude = null;

                        // A zero in either coordinate counts as missing, so both are replaced by
                        // the device location; if that returns null, both stay null and are posted
                        // as null.
                        if (Latitude == decimal.Zero || Longitude == decimal.Zero)
                        {
                            Location location = await Geolocation.GetLocationAsync();
                            if (location != null)
                            {
                                // The doubles are converted to decimal by going through their
                                // string form.
                                latitude = decimal.Parse(location.Latitude.ToString());
                                longitude = decimal.Parse(location.Longitude.ToString());
                            }
                        }
                        else
                        {
                            latitude = Latitude;
                            longitude = Longitude;
                        }
                        // Sent as the Address field; it stays empty in this method.
                        string address = string.Empty;

                        // Later checks override earlier ones, so with 5K and Half Marathon both
                        // checked the code is HalfMarathon; with none checked it stays an empty
                        // string.
                        string rewardCode = string.Empty;
                        if (CheckBox1MileIsChecked)
                            rewardCode = StaticValues.OneMile;
                        if (CheckBox5KIsChecked)
                            rewardCode = StaticValues.FiveK;
                        if (CheckBox5MileIsChecked)
                            rewardCode = StaticValues.FiveMile;
                        if (CheckBox10KIsChecked)
                            rewardCode = StaticValues.TenK;
                        if (CheckBox10MileIsChecked)
                            rewardCode = StaticValues.TenMile;
                        if (CheckBox15KIsChecked)
                            rewardCode = StaticValues.FifteenK;
                        if (CheckBoxHalfMarathonIsChecked)
                            rewardCode = StaticValues.HalfMarathon;
                        if (CheckBoxFullMarathonIsChecked)
                            rewardCode = StaticValues.FullMarathon;
                        if (CheckBoxUltraMarathonIsChecked)
                            rewardCode = StaticValues.UltraMarathon;


                        // The client comes from HttpClientHelper with the admin credentials and is
                        // disposed when the block ends.
                        using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                        {
                            // A null Description is sent as an empty string; DelayPost is true if
                            // either the checkbox or the user's DelayPhotoPosting setting is on;
                            // CreateDate uses local time.
                            PhotoModel photoModel = new PhotoModel
                            {
                                UserId = App.UserIdentifier,
                                FileName = PhotoName,
                                Description = Description == null ? string.Empty : Description,
                                Address = address,
                                Rating = _rating,
                                DelayPost = (DelayPost || App.UserModel.DelayPhotoPosting),
                                HasZallaNixShirt = ZallaNixShirtYes,
                                Photo = PhotoBytes,
                                IsProfilePhoto = false,
                                Latitude = latitude,
                                Longitude = longitude,
                                RewardCode = rewardCode,
                                Active = true,
                                CreateDate = DateTime.Now,
                                CreateUser = App.UserId
                            };

                            // The whole model, including the photo bytes, is serialized into one
                            // UTF-8 JSON body.
                            var jsonString = JsonConvert.SerializeObject(photoModel);
                            var content = new StringContent(jsonString, Encoding.UTF8, "application/json");


                            var posturl = App.BaseApiUrl + "AddUserPhoto";

                            // Success is judged from the StatusCode inside the returned JSON,
                            // which is read back into a PhotoModel, not from the HTTP status.
                            HttpResponseMessage response = await client.PostAsync(posturl, content);

                            string result = await response.Content.ReadAsStringAsync();

                            photoModel = JsonConvert.DeserializeObject<PhotoModel>(result);

                            IsBusy = false;
                            // On success _photoPicked becomes false, so another save tap shows the
                            // already-posted alert; on failure it stays true so the user can
                            // retry. App.UpdateMap is set true only on success.
                            _photoPicked = photoModel.StatusCode != StaticValues.Success;

                            App.UpdateMap = photoModel.StatusCode == StaticValues.Success;

                            if (photoModel.StatusCode == StaticValues.Success)
                            {
                                // Adds the points returned by the server to the user's total,
                                // treating a null total as 0.
                                App.UserModel.TotalPoints = App.UserModel.TotalPoints.GetValueOrDefault() + photoModel.Points;
                                await Application.Current.MainPage.DisplayAlert("Photo Posted", "Your photo has been posted.", "ok");

                                // Navigation back happens before the Facebook share, so sharing
                                // runs after leaving this page while this instance still holds
                                // Description and PhotoBytes.
                                await Shell.Current.GoToAsync("..");

                                if (photoModel.StatusCode == StaticValues.Success && ShareToFacebook)
                                    await PostFacebookPhoto();
                            }
                            else
                            {
                                // Only DailyLimitExceeded shows the server's own message; any
                                // other non-success code shows a generic text.
                                string details = photoModel.StatusCode == VellaVex.StaticValues.DailyLimitExceeded ? photoModel.StatusMessage : "A problem occurred saving your photo.";

                                await Application.Current.MainPage.DisplayAlert("Photo", details, "ok");
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Covers network, location and deserialization failures; the finally block
                        // then clears both flags, and _photoPicked keeps its value so a retry is
                        // possible.
                        await Application.Current.MainPage.DisplayAlert("Photo Add", "A problem occurred saving your photo.", "ok");
                    }
                    finally
                    {
                        _photoSaving = false;
                        IsBusy = false;
                    }
                }
            }
            else
            {
                // Sets the base view model's status before the alert, so the alert text comes from
                // StatusMessage.
                StatusCode = 100;
                StatusMessage = "No network connection";
                await Application.Current.MainPage.DisplayAlert("No Network", StatusMessage, "ok");
            }
            // Runs on every path past the first two guards, including the no-network branch and
            // the null-PhotoBytes case.
            _photoSaving = false;
        }

        /// <summary>
        /// Logs in to Facebook and asks for three permissions. On Completed it stores the active
        /// token in App.FacebookToken and sets StatusCode to Success. Unauthorized and Error show
        /// the plugin's message, and Canceled is silent.
        /// </summary>
        private async Task AuthenticateFacebook()
        {
            string[] permissions = new string[] { "email", "public_profile", "user_friends" };
            FacebookResponse<bool> loginResponse = await CrossFacebookClient.Current.LoginAsync(permissions);
            switch (loginResponse.Status)
            {
                case FacebookActionStatus.Completed:
                    App.FacebookToken = CrossFacebookClient.Current.ActiveToken;
                    StatusCode = StaticValues.Success;
                    break;
                case FacebookActionStatus.Unauthorized:
                    await Application.Current.MainPage.DisplayAlert("Unauthorized", loginResponse.Message, "Ok");
                    break;
                case FacebookActionStatus.Error:
                    await Application.Current.MainPage.DisplayAlert("Error", loginResponse.Message, "Ok");
                    break;
                case FacebookActionStatus.Canceled:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shares a fixed link with fixed text through the Facebook plugin; the share result is not
        /// examined.
        /// </summary>
        private async Task ShareDataAsync()
        {
            var shareContent = new FacebookShareLinkContent("Awesome team of developers, making the world a better place one project or plugin at the time!",
                new Uri("http://www.github.com/crossgeeks"));
            await CrossFacebookClient.Current.ShareAsync(shareContent);
        }
        #endregion

        /// <summary>
        /// Called after a successful post when ShareToFacebook is on. It logs in first when no
        /// session exists, and it goes on to share even if that login did not complete; the share
        /// result is then handled by the switch below.
        /// </summary>
        private async Task PostFacebookPhoto()
        {
            try
            {
                if (!CrossFacebookClient.Current.IsLoggedIn)
                {
                    await AuthenticateFacebook();
                }

                // A single-photo share built from the current Description, which may be null, and
                // the same bytes that were uploaded.
                FacebookSharePhoto facebookSharePhoto = new FacebookSharePhoto(Description, PhotoBytes);

                FacebookSharePhotoContent photoShareContent = new FacebookSharePhotoContent(new[] { facebookSharePhoto });

                var facebookResult = await CrossFacebookClient.Current.ShareAsync(photoShareContent);

                // Only Unauthorized and Error show alerts; Completed and Canceled are silent.
                switch (facebookResult.Status)
                {
                    case FacebookActionStatus.Canceled:
                        break;
                    case FacebookActionStatus.Unauthorized:
                        await Application.Current.MainPage.DisplayAlert("Unauthorized", facebookResult.Message, "Ok");
                        break;
                    case FacebookActionStatus.Error:
                        await Application.Current.MainPage.DisplayAlert("Error", facebookResult.Message, "Ok");
                        break;
                    case FacebookActionStatus.Completed:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions only reach the console, so a failed share shows no alert and does not
                // affect the post that already succeeded.
                System.Console.WriteLine(ex.Message);
            }
        }

        #region info providers
        /// <summary>
        /// Shows a fixed explanation of the shirt option; it changes no state.
        /// </summary>
        private async void OnZallaNixShirtInfoClicked(object obj)
        {
            string message = "If you are wearing a shirt with a ZallaNix logo on the front in your picture, answer yes.";

            await Application.Current.MainPage.DisplayAlert("ZallaNix Shirt", message, "ok");
        }
        /// <summary>
        /// Shows a fixed explanation of the delay option; the delay itself is applied by the server
        /// through the DelayPost flag.
        /// </summary>
        private async void OnDelayPostInfoClicked(object obj)
        {
            string message = "As a safety feature, you can delay posting your picture to the map for 2 hours by checking this box.";

            await Application.Current.MainPage.DisplayAlert("Delay Posting", message, "ok");
        }
        #endregion
        #region ratings
        /// <summary>
        /// Each rating handler sets _rating to N and fills stars 1 to N with the yellow image,
        /// leaving the rest as outlines; the rating can move to any value from 1 to 5 but never
        /// back to 0.
        /// </summary>
        private void OnRating1Clicked(object obj)
        {
            _rating = 1;
            Rating1ImageName = "yellowstar.png";
            Rating2ImageName = "outlinestar.png";
            Rating3ImageName = "outlinestar.png";
            Rating4ImageName = "outlinestar.png";
            Rating5ImageName = "outlinestar.png";
        }
        /// <summary>
        /// Two yellow stars and three outlines; _rating 2 is sent with the post.
        /// </summary>
        private void OnRating2Clicked(object obj)
        {
            _rating = 2;
            Rating1ImageName = "yellowstar.png";
            Rating2ImageName = "yellowstar.png";
            Rating3ImageName = "outlinestar.png";
            Rating4ImageName = "outlinestar.png";
            Rating5ImageName = "outlinestar.png";
        }
        /// <summary>
        /// Three yellow stars and two outlines; _rating 3 is sent with the post.
        /// </summary>
        private void OnRating3Clicked(object obj)
        {
            _rating = 3;
            Rating1ImageName = "yellowstar.png";
            Rating2ImageName = "yellowstar.png";
            Rating3ImageName = "yellowstar.png";
            Rating4ImageName = "outlinestar.png";
            Rating5ImageName = "outlinestar.png";
        }
        /// <summary>
        /// Four yellow stars and one outline; _rating 4 is sent with the post.
        /// </summary>
        private void OnRating4Clicked(object obj)
        {
            _rating = 4;
            Rating1ImageName = "yellowstar.png";
            Rating2ImageName = "yellowstar.png";
            Rating3ImageName = "yellowstar.png";
            Rating4ImageName = "yellowstar.png";
            Rating5ImageName = "outlinestar.png";
        }
        /// <summary>
        /// All five stars yellow; _rating 5 is the highest value sent.
        /// </summary>
        private void OnRating5Clicked(object obj)
        {
            _rating = 5;
            Rating1ImageName = "yellowstar.png";
            Rating2ImageName = "yellowstar.png";
            Rating3ImageName = "yellowstar.png";
            Rating4ImageName = "yellowstar.png";
            Rating5ImageName = "yellowstar.png";
        }
        #endregion
    }
}
