// Stands in for Xamarin.Essentials' Permissions: the user of the stand-in phone grants the camera
// and photo storage when asked.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Granted
    }

    public static class Permissions
    {
        public class Camera
        {
        }

        public class StorageRead
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }
    }
}
