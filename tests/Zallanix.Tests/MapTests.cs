/*
 * Tests the map on the home page and the map for a single post: which photos are pinned,
 * refreshing, opening a post from a pin, and the zoom limit. Pins reads pin titles off the screen,
 * Runs builds the expected titles, and Map fetches the Xamarin.Forms.GoogleMaps map element to
 * check its camera and pin tags.
 */
using System.Linq;
using PhoneHost;
using Xamarin.Forms.GoogleMaps;
using Xunit;
using Zallanix.ViewModels;
using Zallanix.Views;

namespace Zallanix.Tests
{
    public class MapTests
    {
        [Fact]
        public void HomeMapPinsPagesRefreshesOpensPostAndHoldsZoom()
        {
            using (var session = new AppSession())
            {
                session.Register("ann@example.com", "Ann");
                var bob = session.Register("bob@example.com", "Bob");
                var cal = session.Register("cal@example.com", "Cal");
                // With MapLocationsLimit 5, only the newest five of the six photos are pinned,
                // newest first.
                session.Store.Setting.MapPageSize = 2;
                session.Store.Setting.MapLocationsLimit = 5;
                var ids = Enumerable.Range(1, 6).Select(n => session.AddPhoto(bob, "Run " + n).Id).ToList();
                session.StartAndLogIn("ann@example.com");
                Assert.IsType<HomePage>(Phone.Page);
                Assert.Equal(Runs(6, 5, 4, 3, 2), Pins());

                for (int n = 7; n <= 9; n++)
                    ids.Add(session.AddPhoto(cal, "Run " + n).Id);
                // After three more photos, refresh pins the newest five again, so runs 1 to 4 are
                // no longer pinned.
                AppSession.Tap("refresharrows");
                Assert.Equal(Runs(9, 8, 7, 6, 5), Pins());
                ids.Add(session.AddPhoto(cal, "Run 10").Id);
                AppSession.Tap("refresharrows");
                Assert.Equal(Runs(10, 9, 8, 7, 6), Pins());

                // Phone.Find gives the screen number of the pin titled Run 8, and the pin command
                // taps it.
                AppSession.Do($"pin {Phone.Find("Run 8", "pin")}");
                var detail = Assert.IsType<PostDetailPage>(Phone.Page);
                // ids[7] is the eighth photo added, Run 8.
                Assert.Equal(ids[7], ((PostDetailViewModel)detail.BindingContext).Id);
                Assert.Equal("Run 8", ((PostDetailViewModel)detail.BindingContext).Description);

                AppSession.Do("back");
                Assert.IsType<HomePage>(Phone.Page);
                // Zooming 3 past ZoomLimit leaves the camera at ZoomLimit itself.
                AppSession.Do($"zoom {session.Store.Setting.ZoomLimit + 3}");
                Assert.Equal(session.Store.Setting.ZoomLimit.Value, Map().CameraPosition.Zoom);
            }
        }

        [Fact]
        public void PostMapShowsItsPinWhichOpensThePost()
        {
            using (var session = new AppSession())
            {
                session.Register("ann@example.com", "Ann");
                var bob = session.Register("bob@example.com", "Bob");
                var photo = session.AddPhoto(bob, "River loop");
                session.StartAndLogIn("ann@example.com");
                AppSession.Do("tab Pics");
                AppSession.Tap("locationpinicon");
                Assert.IsType<MapPage>(Phone.Page);
                Assert.Equal(new[] { "River loop" }, Pins());
                // The pin's Tag holds the photo id, which ties the pin to its post.
                Assert.Equal(photo.Id, Map().Pins[0].Tag);

                AppSession.Do($"pin {Phone.Find("River loop", "pin")}");
                var detail = Assert.IsType<PostDetailPage>(Phone.Page);
                Assert.Equal(photo.Id, ((PostDetailViewModel)detail.BindingContext).Id);

                // Back on the map, the post still has its one pin.
                AppSession.Do("back");
                Assert.IsType<MapPage>(Phone.Page);
                // Returning from the post leaves the map with one pin, not a second copy.
                Assert.Equal(new[] { "River loop" }, Pins());
            }
        }

        static string[] Runs(params int[] numbers) => numbers.Select(n => "Run " + n).ToArray();

        static string[] Pins() => Phone.Screen().Where(i => i.Kind == "pin").Select(i => i.Text).ToArray();

        /// <summary>
        /// Takes the first screen item whose element is a Map.
        /// </summary>
        static Map Map() => (Map)Phone.Screen().First(i => i.Element is Map).Element;
    }
}
