// Stands in for Xamarin.Essentials' Browser, Map and Share: instead of handing over to another
// app, the stand-in phone writes one line saying what it would open or share.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            var address = new Uri(uri);
            Console.WriteLine($"[phone] browser opens {address}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Only four fields, whereas Essentials' Placemark also has Location, CountryCode, PostalCode,
    /// FeatureName, SubLocality, SubThoroughfare and SubAdminArea.
    /// </summary>
    public class Placemark
    {
        public string CountryName { get; set; }
        public string AdminArea { get; set; }
        public string Thoroughfare { get; set; }
        public string Locality { get; set; }
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Placemark placemark, MapLaunchOptions options)
        {
            Console.WriteLine($"[phone] maps opens {options.Name}: {placemark.Thoroughfare}, {placemark.Locality}, {placemark.AdminArea}, {placemark.CountryName}");
            return Task.CompletedTask;
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            long size = new FileInfo(request.File.FullPath).Length;
            Console.WriteLine($"[phone] shares {request.File.FullPath} ({size} bytes), titled {request.Title}");
            return Task.CompletedTask;
        }
    }
}
