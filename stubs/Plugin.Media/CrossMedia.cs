// Stands in for Plugin.Media's camera and photo gallery: taking or picking a photo hands back the
// JPEG file named by ZALLANIX_PHOTO; unset means the user cancelled.
using System;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(ChosenPhoto());
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            return Task.FromResult(ChosenPhoto());
        }

        static MediaFile ChosenPhoto()
        {
            string path = Environment.GetEnvironmentVariable("ZALLANIX_PHOTO");
            return string.IsNullOrWhiteSpace(path) ? null : new MediaFile(path);
        }
    }
}
