/*
 * Backs the full-size photo page: GetPhoto loads one photo by id and user, keeping both the raw
 * bytes and an ImageSource built from them. The bytes feed sharing through a cache file and
 * posting to Facebook, which logs in first when no session exists; the image source feeds display.
 * Deletion asks for confirmation and calls the data layer with the id of the view model passed as
 * command parameter. On success it flags the map for refresh and navigates back. Errors surface as
 * alerts, except in the Facebook post, where exceptions are only written to the console.
 */
using Plugin.FacebookClient;
using Zallanix.Models;
using VellaVex;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zallanix.ViewModels
{
    public class PicsViewModel : BaseViewModel
    {
        private int id;
        private bool isProfilePhoto;
        private ImageSource photo;
        /// <summary>
        /// Raw bytes of the loaded photo; sharing and the Facebook post read these rather than the
        /// ImageSource.
        /// </summary>
        private byte[] photoBytes;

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

        public bool IsProfilePhoto
        {
            get
            {
                return this.isProfilePhoto;
            }

            set
            {
                if (this.isProfilePhoto == value)
                {
                    return;
                }
                this.isProfilePhoto = value;
                this.OnPropertyChanged(nameof(IsProfilePhoto));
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

        public byte[] PhotoBytes
        {
            get
            {
                return this.photoBytes;
            }

            set
            {
                if (this.photoBytes == value)
                {
                    return;
                }

                this.photoBytes = value;
                this.OnPropertyChanged(nameof(PhotoBytes));
            }
        }

        public Command DeletePhotoCommand { get; }
        public Command FacebookCommand { get; }
        public Command ShareCommand { get; }

        public PicsViewModel()
        {
            // Lambdas wrap the Task-returning handlers so the commands can await them; only the
            // delete command uses its parameter.
            DeletePhotoCommand = new Command(async (object obj) => await OnDeletePhotoClicked(obj));
            FacebookCommand = new Command(async () => await OnFacebookClicked());
            ShareCommand = new Command(async () => await OnShareClicked());
        }

        private async Task OnShareClicked()
        {
            try
            {
                // Save content to shareable file because Share API can not share an image byte[]
                string file = Path.Combine(FileSystem.CacheDirectory, "MyZallaNixImage.jpg");
                // The file name is fixed, so each share overwrites the previous file in the cache
                // directory; a null PhotoBytes makes the write throw and lands in the catch below.
                File.WriteAllBytes(file, this.PhotoBytes);

                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = Title,
                    File = new ShareFile(file)
                });
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "There was a problem sharing.", "Ok");
            }
        }

        private async Task OnFacebookClicked()
        {
            await PostFacebookPhoto();
        }



        private async Task AuthenticateFacebook()
        {
            var permissions = new[] { "email" };
            // Only the email permission is requested; the result status decides whether a token is
            // stored or an alert is shown.
            var response = await CrossFacebookClient.Current.LoginAsync(permissions);
            switch (response.Status)
            {
                case FacebookActionStatus.Completed:
                    // The active token is kept on App, and StatusCode on the base class is set to
                    // Success; the other statuses leave both unchanged, and cancellation shows
                    // nothing.
                    App.FacebookToken = CrossFacebookClient.Current.ActiveToken;
                    base.StatusCode = StaticValues.Success;
                    break;
                case FacebookActionStatus.Unauthorized:
                    await Application.Current.MainPage.DisplayAlert("Unauthorized", response.Message, "Ok");
                    break;
                case FacebookActionStatus.Error:
                    await Application.Current.MainPage.DisplayAlert("Error", response.Message, "Ok");
                    break;
                case FacebookActionStatus.Canceled:
                    break;
            }
        }

        private async Task PostFacebookPhoto()
        {
            try
            {
                // If the user isn't logged in, have them login
                if (!CrossFacebookClient.Current.IsLoggedIn)
                {
                    await AuthenticateFacebook();
                }

                // The same hashtag string is passed to the photo and to the share content; the
                // photo is built from the raw bytes, not the ImageSource.
                var facebookSharePhoto = new FacebookSharePhoto("#wheredoyouzallanix", this.PhotoBytes);
                var facebookSharePhotoContent = new FacebookSharePhotoContent(new[] { facebookSharePhoto }, null, "#wheredoyouzallanix", null);

                var response = await CrossFacebookClient.Current.ShareAsync(facebookSharePhotoContent);
                switch (response.Status)
                {
                    case FacebookActionStatus.Completed:
                        break;
                    case FacebookActionStatus.Unauthorized:
                        await Application.Current.MainPage.DisplayAlert("Unauthorized", response.Message, "Ok");
                        break;
                    case FacebookActionStatus.Error:
                        await Application.Current.MainPage.DisplayAlert("Error", response.Message, "Ok");
                        break;
                    case FacebookActionStatus.Canceled:
                        break;
                }
            }
            catch (Exception exc)
            {
                // Exceptions from login or sharing are only written to the console; the user sees
                // no alert for them.
                Console.WriteLine(exc.Message);
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it and the properties fill in later, once
        /// the fetch completes; on a non-success status nothing changes.
        /// </summary>
        public async void GetPhoto(int id, int userId)
        {
            PhotoModel photoModel = await DataAccessModel.GetFullSizePhotoAsync(id, userId);

            if (photoModel.StatusCode == StaticValues.Success)
            {
                this.Id = photoModel.Id;
                this.PhotoBytes = photoModel.Photo;
                this.IsProfilePhoto = photoModel.IsProfilePhoto;
                // FromStream takes a factory, so a fresh MemoryStream over the same bytes is
                // opened each time the image is loaded; Id and bytes are set first.
                this.Photo = ImageSource.FromStream(() => new MemoryStream(photoModel.Photo));
            }
        }

        // Click handlers
        async Task OnDeletePhotoClicked(object obj)
        {
            if (obj != null)
            {
                bool result = await Application.Current.MainPage.DisplayAlert("Photo", "Delete this photo?", "Yes", "No");
                if (result == true)
                {
                    // The command parameter is cast to PicsViewModel for its Id, and the current
                    // user's identifier is sent with it.
                    BaseModel baseModel = await DataAccessModel.DeletePhotoAsync(((PicsViewModel)obj).Id, App.UserIdentifier);

                    if (baseModel.StatusCode == StaticValues.Success)
                    {
                        // Setting RefreshMap, as a successful login also does, marks the map for
                        // reloading; ".." then pops back to the previous page.
                        App.RefreshMap = true;
                        await Shell.Current.GoToAsync("..");
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Photo", "An error occurred deleting your photo.", "ok");
                    }

                }
            }
        }
    }
}
