/*
 * Drives the photo-posting screen on the simulated phone and then checks the server store. Each
 * test builds an AppSession, registers a user, seeds photos and logs in. It then sends screen
 * commands through AppSession and reads Phone.Page and the command output to see where the app
 * went. The Check helper toggles a control found by its label.
 */
using System.Linq;
using PhoneHost;
using VellaVex;
using Xunit;
using Zallanix.Views;

namespace Zallanix.Tests
{
    public class PostPhotoTests
    {
        [Fact]
        public void RunPhotoWithFiveKAndShirtIsPostedRewardedAndShared()
        {
            using (var session = new AppSession())
            {
                var ann = session.Register("ann@example.com", "Ann");
                session.AddPhoto(ann);
                session.StartAndLogIn("ann@example.com");
                // Points are read before posting so the reward can be checked as a difference, not
                // as an absolute total.
                int before = session.Store.TotalPoints(ann);
                AppSession.Do("tab Pics");
                AppSession.Tap("postpic");
                Assert.IsType<CameraPage>(Phone.Page);

                AppSession.Do("set ZALLANIX_PHOTO " + AppSession.RunPhoto);
                AppSession.Tap("galleryimagesbutton");
                // Taps the third outline star on screen, which the test expects to be stored as a
                // rating of 3.
                AppSession.Do($"tap {Phone.Screen().Where(i => i.Text == "outlinestar.png").ElementAt(2).Number}");
                Check("Yes");
                Check("5K");
                Check("Share to Facebook");
                var output = AppSession.Tap("Post");

                var photo = session.Store.Photos.Last();
                Assert.Equal(ann, photo.UserId);
                Assert.Equal(-33.8688, (double)photo.Latitude.Value, 3);
                Assert.Equal(-151.2093, (double)photo.Longitude.Value, 3);
                Assert.Equal((short)3, photo.Rating);
                Assert.Equal("5K", photo.RewardCode);
                // The expected reward is the UPTAG and 5K points summed and then doubled for the
                // shirt; with 50 and 100 points that would be before + 300. The server's user
                // record and the app's cached UserModel must both show it.
                int points = session.Store.RewardTypes.Where(t => t.RewardCode == "UPTAG" || t.RewardCode == "5K").Sum(t => t.Points) * 2;
                Assert.Equal(before + points, session.Call<UserModel>("GetUser?userId=" + ann).TotalPoints);
                Assert.Equal(before + points, App.UserModel.TotalPoints);
                Assert.Contains("[phone] alert: Photo Posted: Your photo has been posted. [ok]", output);
                Assert.Contains("[phone] Facebook shares", output);
                Assert.IsType<PostsPage>(Phone.Page);
            }
        }

        [Fact]
        public void PostIsRefusedWithoutPhotoAndPastDailyLimit()
        {
            using (var session = new AppSession())
            {
                var ann = session.Register("ann@example.com", "Ann");
                // Filling the user's daily quota first makes the post of the picked photo the one
                // that must be refused.
                for (int i = 0; i < ZallanixApi.Store.DailyPostLimit; i++)
                    session.AddPhoto(ann);
                session.StartAndLogIn("ann@example.com");
                AppSession.Do("tab Pics");
                AppSession.Tap("postpic");

                Assert.Contains("alert: Posting Alert: Photo not picked or is already posted.", AppSession.Tap("Post"));
                AppSession.Do("set ZALLANIX_PHOTO " + AppSession.RunPhoto);
                AppSession.Tap("galleryimagesbutton");
                var output = AppSession.Tap("Post");

                Assert.Equal(ZallanixApi.Store.DailyPostLimit, session.Store.Photos.Count);
                // Asking the server directly for one more photo is refused at the limit, which
                // yields the exact status text the app's alert must pass on.
                var refusal = session.Call<PhotoModel>("AddUserPhoto", new PhotoModel { UserId = ann, Photo = new byte[1] }).StatusMessage;
                Assert.Contains("alert: Photo: " + refusal, output);
                Assert.IsType<CameraPage>(Phone.Page);
            }
        }

        /// <summary>
        /// Toggles the screen item numbered just before the label, so it relies on each toggle
        /// sitting directly before its label text.
        /// </summary>
        static void Check(string label) => AppSession.Do($"toggle {Phone.Find(label, "label") - 1}");
    }
}
