// Stands in for Plugin.FacebookClient's share contents: a set of photos (each a caption and the
// image bytes) or a link with a quote.
using System;
using System.Linq;

namespace Plugin.FacebookClient
{
    public abstract class FacebookShareContent
    {
        // The line saying what is shared, or null when there is nothing that can be shared.
        internal abstract string Describe();
    }

    public class FacebookSharePhoto
    {
        public FacebookSharePhoto(string caption, byte[] image)
        {
            Caption = caption;
            Image = image;
        }

        internal string Caption { get; }

        internal byte[] Image { get; }
    }

    public class FacebookSharePhotoContent : FacebookShareContent
    {
        readonly FacebookSharePhoto[] photos;
        readonly string hashtag;

        public FacebookSharePhotoContent(FacebookSharePhoto[] photos, Uri contentLink = null, string hashtag = null, string[] peopleIds = null)
        {
            this.photos = photos;
            this.hashtag = hashtag;
        }

        internal override string Describe()
        {
            if (photos.Length == 0 || photos.Any(photo => photo.Image == null || photo.Image.Length == 0))
                return null;

            return $"{photos.Length} photo(s), {photos.Sum(photo => photo.Image.Length)} bytes, caption \"{photos[0].Caption}\""
                + (hashtag == null ? "" : $", hashtag {hashtag}");
        }
    }

    public class FacebookShareLinkContent : FacebookShareContent
    {
        readonly string quote;
        readonly Uri link;

        public FacebookShareLinkContent(string quote, Uri link)
        {
            this.quote = quote;
            this.link = link;
        }

        internal override string Describe()
        {
            return $"link {link}, quote \"{quote}\"";
        }
    }
}
