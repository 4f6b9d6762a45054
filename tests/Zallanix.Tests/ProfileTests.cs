/*
 * Exercises the profile area of the app from end to end: the own profile page, the full-size photo
 * view, the update-profile and settings pages, and a buddy's profile. Each test registers users
 * and seeds photos in the AppSession store, then logs in through OpenProfile. It then taps and
 * types on screen and checks both the page shown and the stored user or photo records. The helpers
 * read the photo list's row text, tap a list row and reduce view-model photo lists to sorted ids.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PhoneHost;
using VellaVex;
using Xunit;
using Zallanix.ViewModels;
using Zallanix.Views;

namespace Zallanix.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void ProfileShowsOwnPhotosSavesHandleAndOpensSettings()
        {
            using (var session = new AppSession())
            {
                var ann = session.Register("ann@example.com", "Ann");
                var bob = session.Register("bob@example.com", "Bob");
                // Four photos go to Ann and one to Bob, so the profile must show exactly Ann's
                // four and none of Bob's.
                var own = Enumerable.Range(0, 4).Select(i => session.AddPhoto(ann).Id).ToArray();
                session.AddPhoto(bob);
                OpenProfile(session);

                Assert.Equal("Ann", Phone.Screen().Single(i => i.Placeholder == "Handle").Text);
                Assert.Equal("4 rows", ListText());
                // Shown sorts the ids, so this check ignores the order in which the photos are
                // displayed.
                Assert.Equal(own, Shown(((ProfileViewModel)Phone.Page.BindingContext).PhotoImages));
                Phone.RunUntilIdle();
                // Rows of three, 150 high: four photos need two.
                Assert.Equal(300, ((ProfileViewModel)Phone.Page.BindingContext).PhotoCollectionHeight);

                AppSession.Type("Handle", "Annie");
                AppSession.Do("set ZALLANIX_PHOTO " + AppSession.RunPhoto);
                // Tapping the profile image picks the file named by ZALLANIX_PHOTO, and Save must
                // then store it as the user's photo byte for byte.
                AppSession.Tap("userfillimage.png");
                Assert.Contains("[phone] alert: Profile: Profile saved!", AppSession.Tap("Save"));
                Assert.Equal("Annie", session.Store.User(ann).Handle);
                Assert.Equal(File.ReadAllBytes(AppSession.RunPhoto), session.Store.User(ann).Photo);

                // Saved again without picking, the profile keeps its photo.
                AppSession.Do("back");
                AppSession.Tap("profileicon");
                AppSession.Tap("Save");
                Assert.Equal(File.ReadAllBytes(AppSession.RunPhoto), App.UserModel.Photo);

                AppSession.Tap("Settings");
                Assert.IsType<SettingsPage>(Phone.Page);
            }
        }

        [Fact]
        public void ProfileSavesReportAFailingServer()
        {
            using (var session = new AppSession())
            {
                session.Register("ann@example.com", "Ann");
                OpenProfile(session);
                const string notSaved = "[phone] alert: Profile: Profile was not saved!!! [ok]";
                // Every save made while the server fails must end in the not-saved alert.
                Assert.Contains(notSaved, AppSession.WhileServerFails(() => AppSession.Tap("Save")));

                // Opening Update Profile during a failure must not surface an exception; its saves
                // are then checked both with and without the extra flag.
                Assert.DoesNotContain("[phone] exception", AppSession.WhileServerFails(() => AppSession.Tap("Update Profile")));
                Assert.Contains(notSaved, AppSession.WhileServerFails(() => AppSession.Tap("Save"), true));
                Assert.Contains(notSaved, AppSession.WhileServerFails(() => AppSession.Tap("Save")));
                // The busy flag must be cleared even after saves that failed.
                Assert.False(((UpdateProfileViewModel)Phone.Page.BindingContext).IsBusy);

                AppSession.Do("back");
                AppSession.Tap("Settings");
                // Save on the settings page reports a failure in the same way.
                Assert.Contains(notSaved, AppSession.WhileServerFails(() => AppSession.Tap("Save"), true));
            }
        }

        [Fact]
        public void FullSizePhotoDeleteAskedAndShareWritesFile()
        {
            using (var session = new AppSession())
            {
                var ann = session.Register("ann@example.com", "Ann");
                var photo = session.AddPhoto(ann);
                OpenProfile(session);
                // Row 1 holds the only seeded photo, and tapping it opens the full-size view.
                TapRow(1);
                Assert.IsType<PicsPage>(Phone.Page);

                var shared = AppSession.Tap("shareicon").Split('\n').Single(l => l.StartsWith("[phone] shares "));
                // The path is the text between the prefix and " ("; for "[phone] shares /tmp/a.jpg
                // (image)" it is /tmp/a.jpg. The shared file must hold the same bytes as the
                // picked photo.
                var file = shared.Substring("[phone] shares ".Length, shared.IndexOf(" (") - "[phone] shares ".Length);
                Assert.Equal(File.ReadAllBytes(AppSession.RunPhoto), File.ReadAllBytes(file));

                Assert.Contains("[phone] alert: Photo: Delete this photo? [Yes/No]", AppSession.Tap("trashcan"));
                AppSession.Do("no");
                Assert.IsType<PicsPage>(Phone.Page);
                // Answering no leaves the photo active and keeps the viewer open.
                Assert.True(session.Store.Photos.Single(p => p.Id == photo.Id).Active);

                AppSession.Tap("trashcan");
                AppSession.Do("yes");
                // Answering yes clears Active but keeps the record, then returns to the profile
                // with an empty list.
                Assert.False(session.Store.Photos.Single(p => p.Id == photo.Id).Active);
                Assert.IsType<ProfilePage>(Phone.Page);
                Assert.Equal("0 rows", ListText());
            }
        }

        [Fact]
        public void UpdateProfileSavesAddressCoordinatesAndPickedPhoto()
        {
            using (var session = new AppSession())
            {
                var ann = session.Register("ann@example.com", "Ann");
                OpenProfile(session);
                AppSession.Tap("Update Profile");
                Assert.IsType<UpdateProfilePage>(Phone.Page);

                AppSession.Type("Address", "1600 Broadway");
                AppSession.Type("City", "Denver");
                AppSession.Type("State", "CO");
                AppSession.Do("set ZALLANIX_PHOTO " + AppSession.RunPhoto);
                AppSession.Tap("userfillimage.png");
                Assert.Contains("[phone] alert: Profile: Profile saved!", AppSession.Tap("Save"));

                var user = session.Store.User(ann);
                Assert.Equal("1600 Broadway", user.Address);
                // The typed address is expected to be turned into these coordinates when it is
                // saved.
                Assert.Equal(39.7392m, user.Latitude);
                Assert.Equal(-104.9903m, user.Longitude);
                Assert.Equal(File.ReadAllBytes(AppSession.RunPhoto), user.Photo);
            }
        }

        [Fact]
        public void SettingsSaveSwitchOpenLinksAndLogOut()
        {
            using (var session = new AppSession())
            {
                var ann = session.Register("ann@example.com", "Ann");
                OpenProfile(session);
                AppSession.Tap("Settings");

                var items = Phone.Screen();
                var label = items.Single(i => i.Text == "Allow Buddies").Number;
                // The switch is found as the first switch numbered after the "Allow Buddies"
                // label, so this depends on that screen order.
                AppSession.Do($"toggle {items.First(i => i.Number > label && i.Kind == "switch").Number}");
                Assert.Contains("[phone] alert: Profile: Profile saved!", AppSession.Tap("Save"));
                Assert.True(session.Store.User(ann).AllowFriending);
                // Only the buddies switch changes; the other setting stays off.
                Assert.False(session.Store.User(ann).DelayPhotoPosting);

                Assert.Contains("[phone] browser opens " + session.Store.Setting.TermsOfServiceUrl, AppSession.Tap("Terms of Service"));
                Assert.Contains("[phone] browser opens " + session.Store.Setting.PrivacyPolicyUrl, AppSession.Tap("Privacy Policy"));

                AppSession.Tap("Log Out");
                Assert.IsType<LoginPage>(Phone.Page);
                // A start after logging out must still open login, so logging out drops the saved
                // login.
                Phone.Start();
                Assert.IsType<LoginPage>(Phone.Page);
            }
        }

        [Fact]
        public void BuddyProfileShowsOnlyTheirPhotosWhenScrolledAndInvites()
        {
            using (var session = new AppSession())
            {
                var ann = session.Register("ann@example.com", "Ann");
                var bob = session.Register("bob@example.com", "Bob");
                session.AddPhoto(ann);
                // Bob gets two more photos than one page holds, so his list needs a second page.
                // Ann's own photo must never appear there.
                var bobs = Enumerable.Range(0, session.Store.Setting.PageSize.Value + 2).Select(i => session.AddPhoto(bob).Id).ToArray();
                session.Call<UserFriendModel>("AddUserFriend", new UserFriendModel { UserId = ann, UserFriendId = bob });
                OpenProfile(session);
                AppSession.Tap("Buddies");
                AppSession.Tap("Bob");
                Assert.IsType<ProfileDetailPage>(Phone.Page);

                // The first look shows the first page and, being the list's end, asks for the next.
                var screen = Phone.Screen();
                Assert.Contains(screen, i => i.Text == "Bob Runner");
                Assert.Equal(session.Store.Setting.PageSize + " rows", screen.First(i => i.Kind == "list").Text);
                Phone.RunUntilIdle();
                // Rows hold three photos and are 150 high; adding 2 before dividing rounds the row
                // count up. With a page size of 10, twelve photos give 14 / 3 = 4 rows, which is
                // 600 high.
                Assert.Equal((bobs.Length + 2) / 3 * 150, ((ProfileDetailViewModel)Phone.Page.BindingContext).PhotoCollectionHeight);
                // Once the next page has loaded, the list holds all of Bob's photos.
                Assert.Equal(bobs.Length + " rows", ListText());
                Assert.Equal(bobs, Shown(((ProfileDetailViewModel)Phone.Page.BindingContext).PhotoImages));

                AppSession.Tap("invitebuddyicon");
                Assert.IsType<InvitePage>(Phone.Page);
            }
        }

        static void OpenProfile(AppSession session)
        {
            session.StartAndLogIn("ann@example.com");
            AppSession.Tap("profileicon");
            Assert.IsType<ProfilePage>(Phone.Page);
        }

        /// <summary>The photo list's row count as shown; showing its end raises the scroll threshold.</summary>
        static string ListText() => Phone.Screen().First(i => i.Kind == "list").Text;

        /// <summary>
        /// Taps the first screen item in the given list row.
        /// </summary>
        static void TapRow(int row) => AppSession.Do($"tap {Phone.Screen().First(i => i.Row == row).Number}");

        static int[] Shown(IEnumerable<PhotoImageViewModel> photos) => photos.Select(p => p.Id).OrderBy(id => id).ToArray();
    }
}
