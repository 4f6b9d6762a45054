// Stands in for Plugin.Media's photo file and the options the code sets when taking or picking
// one. The stand-in phone hands the file over as it is: it neither resizes, recompresses nor
// rotates it.
using System.IO;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Medium,
        Full
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
        public bool SaveMetaData { get; set; }
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
        public bool SaveMetaData { get; set; }
    }

    public class MediaFile
    {
        internal MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        public Stream GetStreamWithImageRotatedForExternalStorage()
        {
            return File.OpenRead(Path);
        }
    }
}
