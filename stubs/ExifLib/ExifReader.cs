// Replaces ExifLib's JPEG reader for CameraViewModel: the EXIF GPS position of a photo, read
// with MetadataExtractor. A photo without GPS leaves GpsLatitude and GpsLongitude null, and a
// stream that is no image throws; the caller catches both.
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace ExifLib
{
    public enum ExifGpsLatitudeRef
    {
        North,
        South
    }

    public enum ExifGpsLongitudeRef
    {
        East,
        West
    }

    public class JpegInfo
    {
        public ExifGpsLatitudeRef GpsLatitudeRef { get; internal set; }

        public ExifGpsLongitudeRef GpsLongitudeRef { get; internal set; }

        // Degrees, minutes and seconds.
        public double[] GpsLatitude { get; internal set; }

        public double[] GpsLongitude { get; internal set; }
    }

    public static class ExifReader
    {
        public static JpegInfo ReadJpeg(Stream stream)
        {
            var directories = ImageMetadataReader.ReadMetadata(stream);
            var info = new JpegInfo();

            var gps = directories.OfType<GpsDirectory>().FirstOrDefault();
            if (gps != null)
            {
                info.GpsLatitudeRef = gps.GetString(GpsDirectory.TagLatitudeRef) == "S" ? ExifGpsLatitudeRef.South : ExifGpsLatitudeRef.North;
                info.GpsLongitudeRef = gps.GetString(GpsDirectory.TagLongitudeRef) == "W" ? ExifGpsLongitudeRef.West : ExifGpsLongitudeRef.East;
                info.GpsLatitude = gps.GetRationalArray(GpsDirectory.TagLatitude)?.Select(part => part.ToDouble()).ToArray();
                info.GpsLongitude = gps.GetRationalArray(GpsDirectory.TagLongitude)?.Select(part => part.ToDouble()).ToArray();
            }
            return info;
        }
    }
}
