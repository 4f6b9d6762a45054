// Stands in for Xamarin.Essentials' FileSystem, AppInfo and DeviceDisplay: the phone's folders
// (under ZALLANIX_DEVICE_DIR, default ~/.zallanix), the app's version and the screen of the
// stand-in phone.
using System;
using System.IO;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        internal static string DeviceDirectory
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("ZALLANIX_DEVICE_DIR");
                if (string.IsNullOrWhiteSpace(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".zallanix");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(DeviceDirectory, "cache")).FullName;
    }

    public static class AppInfo
    {
        static Version Version => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version;

        public static string VersionString => Version.ToString(2);

        public static string BuildString => Version.Build.ToString();
    }

    public struct DisplayInfo
    {
        internal DisplayInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// MainDisplayInfo is always 1080 by 1920 in this stub, unlike Xamarin.Essentials, which
        /// reports the size of the device's actual screen.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920);
    }
}
