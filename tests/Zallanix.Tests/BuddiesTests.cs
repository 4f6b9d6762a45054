/*
 * Covers the buddy features: accepting and deleting buddies, listing non-buddies to invite,
 * inviting by e-mail, and when log messages are posted. Tests seed users and relations directly
 * through session.Call, passing a server method name and a model. They then log in and move
 * through the profile menu. Screen items with Row above 0 are list rows. Handles collects the
 * labels in those rows. TapInRow finds a handle's row and taps a control in that same row, since
 * every row carries the same icons.
 */
using System.Linq;
using PhoneHost;
using VellaVex;
using Xunit;
using Zallanix.Views;

namespace Zallanix.Tests
{
    public class BuddiesTests
    {
        [Fact]
        public void InviteReceivedIsAcceptedAndBuddyDeletedLeaves()
        {
            using (var session = new AppSession())
            {
                var ann = session.Register("ann@example.com", "Ann");
                var bob = session.Register("bob@example.com", "Bob");
                var cid = session.Register("cid@example.com", "Cid");
                // Seeds an invite from the second user to the first and a friendship with the
                // third. The list shows the buddy before the pending invite.
                session.Call<UserInviteModel>("AddUserInvite", new UserInviteModel { UserId = ann, InviterUserId = bob });
                session.Call<UserFriendModel>("AddUserFriend", new UserFriendModel { UserId = ann, UserFriendId = cid });
                session.StartAndLogIn("ann@example.com");
                AppSession.Tap("profileicon");
                // The "button" argument limits the tap to a button with that text.
                AppSession.Tap("Buddies", "button");
                Assert.IsType<FriendsPage>(Phone.Page);
                Assert.Equal(new[] { "Cid", "Bob" }, Handles());

                // Accepting first shows a Yes/No alert, which the yes command answers.
                Assert.Contains("[phone] alert: Invite: Accept this invite? [Yes/No]", TapInRow("Bob", "addbuddy"));
                AppSession.Do("yes");
                // Accepting turns the invite into a friendship with the inviter, removes the
                // invite and takes the add-buddy icon off the screen.
                Assert.Contains(session.Store.UserFriends, f => f.UserId == ann && f.UserFriendId == bob);
                Assert.Empty(session.Store.UserInvites);
                Assert.DoesNotContain(Phone.Screen(), i => i.Text == "addbuddy");

                Assert.Contains("[phone] alert: Buddy: Delete this buddy? [Yes/No]", TapInRow("Cid", "trashcan.png"));
                AppSession.Do("yes");
                Assert.Equal(new[] { "Bob" }, Handles());
                // Afterwards no friendship names the deleted user on either side.
                Assert.DoesNotContain(session.Store.UserFriends, f => f.UserFriendId == cid || f.UserId == cid);

                // The buddy just accepted is deleted from the same row.
                TapInRow("Bob", "trashcan.png");
                AppSession.Do("yes");
                Assert.Empty(Handles());
                // Deleting the last buddy leaves both the list and the stored friendships empty.
                Assert.Empty(session.Store.UserFriends);
            }
        }

        [Fact]
        public void AddBuddiesListsNonBuddiesSearchesAndTogglesInvite()
        {
            using (var session = new AppSession())
            {
                // The fourth user is already a buddy through a friendship stored the other way
                // round (it names the fourth user as UserId). It is still left out of the Add
                // Buddies list, which shows only the other two.
                var ann = session.Register("ann@example.com", "Ann");
                var bob = session.Register("bob@example.com", "Bobcat");
                session.Register("rob@example.com", "Robin");
                var cid = session.Register("cid@example.com", "Cid");
                session.Call<UserFriendModel>("AddUserFriend", new UserFriendModel { UserId = cid, UserFriendId = ann });
                session.StartAndLogIn("ann@example.com");
                AppSession.Tap("profileicon");
                AppSession.Tap("Add Buddies", "button");
                Assert.IsType<AddFriendsPage>(Phone.Page);
                Assert.Equal(new[] { "Bobcat", "Robin" }, Handles());

                // The search ignores case and matches part of a handle, so BOB finds Bobcat.
                AppSession.Type("Search...", "BOB");
                Assert.Equal(new[] { "Bobcat" }, Handles());

                // The icon flips between addbuddy.png and addbuddyon.png, and each tap adds or
                // removes the stored invite.
                TapInRow("Bobcat", "addbuddy.png");
                Assert.Contains(session.Store.UserInvites, i => i.InviterUserId == ann && i.UserId == bob);
                TapInRow("Bobcat", "addbuddyon.png");
                Assert.Empty(session.Store.UserInvites);
                // With one search result showing, that result is row 1, and it has its plain icon
                // back.
                Assert.Contains(Phone.Screen(), i => i.Row == 1 && i.Text == "addbuddy.png");
            }
        }

        [Fact]
        public void InviteByEmailNeedsNameAndSendsToPickedContact()
        {
            using (var session = new AppSession())
            {
                var ann = session.Register("ann@example.com", "Ann");
                // Only the email is typed, so the message still holds its [Name] placeholder and
                // the send is refused.
                OpenInvite(session);
                AppSession.Type("Email", "someone@example.com");
                Assert.Contains("[phone] alert: Invite: Replace [Name] with a person's name! [ok]", AppSession.Tap("Send"));
                Assert.Empty(session.Store.Invites);

                // The set command fixes what the contact picker returns. Picking fills the email
                // entry and puts the contact's name in the message greeting.
                AppSession.Do("set ZALLANIX_CONTACT Bob Jones <bob@example.com>");
                AppSession.Tap("Contacts");
                Assert.Equal("bob@example.com", Phone.Screen().First(i => i.Placeholder == "Email").Text);
                Assert.StartsWith("Hi Bob Jones,", Phone.Screen().Single(i => i.Kind == "editor").Text);
                // A failed send stays on the invite page. The retry succeeds and asks a question,
                // and answering yes leads to the buddies page.
                Assert.Contains("[phone] alert: Invite: There was an issue sending your invite! [ok]", AppSession.WhileServerFails(() => AppSession.Tap("Send"), true));
                Assert.IsType<InvitePage>(Phone.Page);
                Assert.Contains("[phone] alert: Invite: Invite has been sent! [ok]", AppSession.Tap("Send"));
                AppSession.Do("yes");
                Assert.IsType<FriendsPage>(Phone.Page);
                // Only the successful send stored an invite, from the sender to the picked
                // address.
                var invite = Assert.Single(session.Store.Invites);
                Assert.Equal(ann, invite.UserId);
                Assert.Equal("bob@example.com", invite.EmailTo);
                Assert.Contains(session.Store.Emails, e => e.StartsWith("E-mail to: bob@example.com") && e.Contains("Hi Bob Jones,"));
            }
        }

        [Fact]
        public void InviteChecksEachEntry()
        {
            using (var session = new AppSession())
            {
                session.Register("ann@example.com", "Ann");
                OpenInvite(session);
                // The message editor has no placeholder, so it is found by kind and typed into by
                // its screen number.
                int message = Phone.Screen().Single(i => i.Kind == "editor").Number;
                AppSession.Do($"type {message} Hi Bob");
                Assert.Contains("[phone] alert: Invite: An Email Address must be entered! [ok]", AppSession.Tap("Send"));
                AppSession.Type("Email", "bob@example.com");
                // Clearing this entry makes the subject check the next one to fail, now that an
                // email is filled in.
                AppSession.Type("Where Do You ZallaNix Invitation", "");
                Assert.Contains("[phone] alert: Invite: An Email Subject must be entered! [ok]", AppSession.Tap("Send"));
                AppSession.Type("Subject", "Run with me");
                // A type command with no text empties the editor.
                AppSession.Do($"type {message}");
                Assert.Contains("[phone] alert: Invite: A message must be entered! [ok]", AppSession.Tap("Send"));
                // None of the refused sends stored an invite or a mail.
                Assert.Empty(session.Store.Invites);
                Assert.Empty(session.Store.Emails);
            }
        }

        [Fact]
        public void StartLoggedOutPostsLogMessagesOnlyWhenLoggingIsOn()
        {
            using (var session = new AppSession())
            {
                Phone.Start();
                Assert.IsType<LoginPage>(Phone.Page);
                // With logging on in the seed, a logged-out start posts messages with user id 0.
                Assert.Contains(session.Store.LogMessages, l => l.Message == "App: IsUserRegistered: False" && l.UserId_Id == 0);
                Assert.Contains(session.Store.LogMessages, l => l.Message == "SetApplicationSettings: Before SetCurrentLatLong");

                session.Store.LogMessages.Clear();
                // With the app's IsLogging off, a logged-out start posts nothing.
                session.Store.Setting.IsLogging = false;
                Phone.Start();
                Assert.IsType<LoginPage>(Phone.Page);
                Assert.Empty(session.Store.LogMessages);

                // With the app's logging off, a user's own IsLogging still sends that user's messages.
                var ann = session.Register("ann@example.com", "Ann");
                session.Register("bob@example.com", "Bob");
                // Logging is switched on for the first user only, so the second user's start posts
                // nothing.
                session.Store.User(ann).IsLogging = true;
                session.StartAndLogIn("bob@example.com");
                // The second Phone.Start restarts the app with the user still logged in, so it
                // opens on the home page.
                Phone.Start();
                Assert.IsType<HomePage>(Phone.Page);
                Assert.Empty(session.Store.LogMessages);

                AppSession.Tap("profileicon");
                AppSession.Tap("Settings");
                AppSession.Tap("Log Out");
                session.StartAndLogIn("ann@example.com");
                Phone.Start();
                Assert.IsType<HomePage>(Phone.Page);
                Assert.NotEmpty(session.Store.LogMessages);
                // Every message posted carries the logging user's id.
                Assert.All(session.Store.LogMessages, l => Assert.Equal(ann, l.UserId_Id));
            }
        }

        /// <summary>
        /// Logs in the first seeded user and goes from the profile menu, through Buddies, to the
        /// invite page.
        /// </summary>
        static void OpenInvite(AppSession session)
        {
            session.StartAndLogIn("ann@example.com");
            AppSession.Tap("profileicon");
            AppSession.Tap("Buddies", "button");
            AppSession.Tap("invitebuddyicon");
            Assert.IsType<InvitePage>(Phone.Page);
        }

        /// <summary>
        /// Labels in list rows, in screen order, which are the handles of the listed users.
        /// </summary>
        static string[] Handles() => Phone.Screen().Where(i => i.Row > 0 && i.Kind == "label").Select(i => i.Text).ToArray();

        static string TapInRow(string handle, string source)
        {
            // Uses the first row whose item text equals the handle. The tap then goes, by screen
            // number, to the item with the given text in that row.
            var row = Phone.Screen().First(i => i.Row > 0 && i.Text == handle).Row;
            return Phone.Execute("tap " + Phone.Screen().First(i => i.Row == row && i.Text == source).Number);
        }
    }
}
