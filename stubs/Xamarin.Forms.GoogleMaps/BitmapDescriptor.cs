// Stands in for the pin icons of Xamarin.Forms.GoogleMaps: an image the map would draw for a pin,
// kept here as its bytes.
using System.IO;

namespace Xamarin.Forms.GoogleMaps
{
    public class BitmapDescriptor
    {
        internal BitmapDescriptor(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromStream(Stream stream)
        {
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return new BitmapDescriptor(bytes.ToArray());
            }
        }
    }
}
