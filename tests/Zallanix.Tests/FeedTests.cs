/*
 * Tests the Pics feed: the recent and buddies lists, paging with an ad row mixed in, star ratings,
 * cheer and invite toggles both in rows and on the post detail page, and cutting long
 * descriptions. Photos are seeded with AddPhoto, which takes an optional rating, and the screen is
 * read back row by row. Rows names each list row by its first tappable label, RowOf gathers every
 * item in the row of a given description, and TapIn taps an image in that row by its screen
 * number.
 */
using System.Collections.Generic;
using System.Linq;
using PhoneHost;
using VellaVex;
using Xunit;
using Zallanix.Views;

namespace Zallanix.Tests
{
    public class FeedTests
    {
        [Fact]
        public void RecentListsPostsWithStarsPagesCheersInvitesAndShowsTheAd()
        {
            using (var session = new AppSession())
            {
                var me = session.Register("me@example.com", "Me");
                var bob = session.Register("bob@example.com", "Bob");
                // Photos are rated i % 5 + 1, so runs 1 to 7 get 2, 3, 4, 5, 1, 2 and 3 stars.
                var photos = Enumerable.Range(1, 7).Select(i => session.AddPhoto(bob, "Run " + i, (short)(i % 5 + 1))).ToList();
                session.StartAndLogIn("me@example.com");
                AppSession.Do("tab Pics");
                Assert.IsType<PostsPage>(Phone.Page);

                // Seed: PageSize 5 and the rwpics ad's Frequency 3; the last row shown loads the next page.
                Assert.Equal(new[] { "Run 7", "Run 6", "Run 5", "ad", "Run 4", "Run 3" }, Rows());
                // Running until idle lets the next page finish loading, which adds the last two
                // posts after the ad.
                Phone.RunUntilIdle();
                Assert.Equal(new[] { "Run 7", "Run 6", "Run 5", "ad", "Run 4", "Run 3", "Run 2", "Run 1" }, Rows());
                // Run n was rated n % 5 + 1.
                for (int run = 1; run <= 7; run++)
                {
                    Assert.Equal(run % 5 + 1, RowOf("Run " + run).Count(i => i.Text == "yellowstar.png"));
                    Assert.Contains(RowOf("Run " + run), i => i.Text == "Bob");
                }

                // Cheering switches the icon to cheerson.png, raises the count label to 1 and
                // stores an acknowledgement for the newest photo, photos[6].
                TapIn("Run 7", "cheers.png");
                Assert.Contains(RowOf("Run 7"), i => i.Text == "cheerson.png");
                Assert.Contains(RowOf("Run 7"), i => i.Kind == "label" && i.Text == "1");
                Assert.Contains(session.Store.Acknowledgements, a => a.UserId == me && a.UserPhotoId == photos[6].Id);
                // Tapping again undoes all three.
                TapIn("Run 7", "cheerson.png");
                Assert.Contains(RowOf("Run 7"), i => i.Text == "cheers.png");
                Assert.Contains(RowOf("Run 7"), i => i.Kind == "label" && i.Text == "0");
                Assert.Empty(session.Store.Acknowledgements);

                TapIn("Run 7", "addbuddy.png");
                Assert.Contains(RowOf("Run 7"), i => i.Text == "addbuddyon.png");
                Assert.Contains(session.Store.UserInvites, v => v.InviterUserId == me && v.UserId == bob);
                TapIn("Run 7", "addbuddyon.png");
                Assert.Contains(RowOf("Run 7"), i => i.Text == "addbuddy.png");
                Assert.Empty(session.Store.UserInvites);

                // The ad is row 4, after the first three posts, and is tapped through its image
                // button.
                var ad = Phone.Screen().First(i => i.Row == 4 && i.Kind == "image button");
                var url = session.Store.Advertisements.First(a => a.Location == "rwpics").Url;
                Assert.Contains("[phone] browser opens " + url, AppSession.Do($"tap {ad.Number}"));
            }
        }

        [Fact]
        public void BuddiesListsOnlyBuddiesPostsAndACheerOnTheDetailShowsOnReturn()
        {
            using (var session = new AppSession())
            {
                var me = session.Register("me@example.com", "Me");
                var bob = session.Register("bob@example.com", "Bob");
                var carl = session.Register("carl@example.com", "Carl");
                var bobRun = session.AddPhoto(bob, "Bob run");
                session.AddPhoto(carl, "Carl run");
                session.Call<UserFriendModel>("AddUserFriend", new UserFriendModel { UserId = me, UserFriendId = bob });
                session.StartAndLogIn("me@example.com");
                AppSession.Do("tab Pics");
                AppSession.Tap("Buddies");
                // Only the buddy's post is listed; the other user's post is not.
                Assert.Equal(new[] { "Bob run" }, Rows());

                AppSession.Tap("Bob run");
                Assert.IsType<PostDetailPage>(Phone.Page);
                AppSession.Tap("cheers.png");
                // A cheer made on the detail page shows in the list row after going back, with the
                // count 1.
                AppSession.Do("back");
                Assert.IsType<PostsPage>(Phone.Page);
                Assert.Equal(new[] { "Bob run" }, Rows());
                Assert.Contains(RowOf("Bob run"), i => i.Text == "cheerson.png");
                Assert.Contains(RowOf("Bob run"), i => i.Kind == "label" && i.Text == "1");
                Assert.Contains(session.Store.Acknowledgements, a => a.UserId == me && a.UserPhotoId == bobRun.Id);
            }
        }

        [Fact]
        public void PostDetailShowsStarsTogglesCheerAndInviteAndNoCheerForOwnPost()
        {
            using (var session = new AppSession())
            {
                var me = session.Register("me@example.com", "Me");
                var bob = session.Register("bob@example.com", "Bob");
                var bobRun = session.AddPhoto(bob, "Bob run", 4);
                session.AddPhoto(me, "My run", 2);
                session.StartAndLogIn("me@example.com");
                AppSession.Do("tab Pics");
                // The row's image button opens that post's detail page.
                AppSession.Do($"tap {RowOf("Bob run").First(i => i.Kind == "image button").Number}");
                Assert.IsType<PostDetailPage>(Phone.Page);
                Assert.Contains(Phone.Screen(), i => i.Text == "Bob run");
                // The detail page shows four yellow stars for the rating 4 given at AddPhoto.
                Assert.Equal(4, Phone.Screen().Count(i => i.Text == "yellowstar.png"));

                AppSession.Tap("cheers.png");
                Assert.Contains(Phone.Screen(), i => i.Text == "cheerson.png");
                Assert.Contains(Phone.Screen(), i => i.Kind == "label" && i.Text == "1");
                Assert.Contains(session.Store.Acknowledgements, a => a.UserId == me && a.UserPhotoId == bobRun.Id);
                AppSession.Tap("cheerson.png");
                Assert.Contains(Phone.Screen(), i => i.Text == "cheers.png");
                Assert.Empty(session.Store.Acknowledgements);

                AppSession.Tap("addbuddy.png");
                Assert.Contains(Phone.Screen(), i => i.Text == "addbuddyon.png");
                Assert.Contains(session.Store.UserInvites, v => v.InviterUserId == me && v.UserId == bob);
                AppSession.Tap("addbuddyon.png");
                Assert.Contains(Phone.Screen(), i => i.Text == "addbuddy.png");
                Assert.Empty(session.Store.UserInvites);

                AppSession.Do("back");
                // The cheer button is disabled on the user's own post, both in the list and on its
                // detail page.
                Assert.False(RowOf("My run").First(i => i.Text == "cheers.png").Enabled);
                AppSession.Tap("My run");
                Assert.Contains(Phone.Screen(), i => i.Text == "My run");
                Assert.False(Phone.Screen().First(i => i.Text == "cheers.png").Enabled);
            }
        }

        [Fact]
        public void FeedCutsDescriptionsOver87CharactersWithDots()
        {
            using (var session = new AppSession())
            {
                var me = session.Register("me@example.com", "Me");
                var bob = session.Register("bob@example.com", "Bob");
                // Descriptions of 88 and 87 characters. The 87-character one is kept whole, and
                // the longer one is cut to 87 characters followed by four dots.
                session.AddPhoto(bob, new string('L', 88));
                session.AddPhoto(bob, new string('S', 87));
                session.Call<UserFriendModel>("AddUserFriend", new UserFriendModel { UserId = me, UserFriendId = bob });
                session.StartAndLogIn("me@example.com");
                AppSession.Do("tab Pics");
                // The later photo is listed first, and the buddies list cuts descriptions the same
                // way as the recent list.
                var expected = new[] { new string('S', 87), new string('L', 87) + "...." };
                Assert.Equal(expected, Rows());
                AppSession.Tap("Buddies");
                Assert.Equal(expected, Rows());
            }
        }

        /// <summary>Each row of the list shown: its description, or "ad" for an ad row.</summary>
        static List<string> Rows()
        {
            // Items are grouped by row. A row without a tappable label is an ad row and is named
            // "ad".
            return Phone.Screen().Where(i => i.Row > 0).GroupBy(i => i.Row)
                .Select(row => row.FirstOrDefault(i => i.Kind == "label" && i.Tappable)?.Text ?? "ad").ToList();
        }

        static List<ScreenItem> RowOf(string description)
        {
            var items = Phone.Screen();
            // The first row holding the description; First throws, failing the test, if there is
            // none.
            int row = items.First(i => i.Row > 0 && i.Text == description).Row;
            return items.Where(i => i.Row == row).ToList();
        }

        static void TapIn(string description, string image)
        {
            AppSession.Do($"tap {RowOf(description).First(i => i.Text == image).Number}");
        }
    }
}
