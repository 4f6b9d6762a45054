/*
 * Drives the login, register and reset-password pages end to end through a scripted phone. Each
 * test opens an AppSession in a using block so its store and app state are disposed afterwards. It
 * then seeds users, starts the phone, types into entries found by placeholder and taps controls
 * found by text. Each tap returns the phone's output, including alerts and browser openings, which
 * the tests match with Assert.Contains. The resulting page type and the App.UserModel fields show
 * where navigation and login ended. Fill is the shared helper that fills in and submits the
 * register form.
 */
using System.Linq;
using PhoneHost;
using Xunit;
using Zallanix.ViewModels;
using Zallanix.Views;

namespace Zallanix.Tests
{
    public class AccountTests
    {
        [Fact]
        public void WrongPasswordIsRefusedAndRightOneOpensHome()
        {
            using (var session = new AppSession())
            {
                // Register returns the new user's id. A second account is present, so the id
                // checked at the end tells the two users apart.
                var id = session.Register("ann@example.com", "Ann");
                session.Register("bob@example.com", "Bob");

                // The phone starts only after seeding, and a logged-out app opens on the login
                // page.
                Phone.Start();
                AppSession.Type("Email", "ann@example.com");
                AppSession.Type("Password", "Wrong123");
                Assert.Contains("[phone] alert: Invalid Login: Login failed. Invalid e-mail or password. [ok]", AppSession.Tap("Login"));
                Assert.IsType<LoginPage>(Phone.Page);
                // Besides the alert, a refused login leaves UserId null, so no user state was set.
                Assert.Null(App.UserModel.UserId);

                // Only the password is retyped; the email entry keeps the value typed before the
                // failed attempt. AppSession.Password is the password that seeded accounts log in
                // with.
                AppSession.Type("Password", AppSession.Password);
                AppSession.Tap("Login");
                Assert.IsType<HomePage>(Phone.Page);
                // Both the numeric Id returned by Register and the email stored as UserId must
                // match the logged-in account.
                Assert.Equal(id, App.UserModel.Id);
                Assert.Equal("ann@example.com", App.UserModel.UserId);
            }
        }

        [Fact]
        public void RegisterThenLogInWithTheNewAccount()
        {
            using (var session = new AppSession())
            {
                Phone.Start();
                AppSession.Tap("New here? Register");
                Assert.IsType<RegisterPage>(Phone.Page);
                // Each legal link's URL is read from the store's Setting, so the check follows
                // whatever the seed holds.
                Assert.Contains("[phone] browser opens " + session.Store.Setting.TermsOfServiceUrl, AppSession.Tap("Terms of Service"));
                Assert.Contains("[phone] browser opens " + session.Store.Setting.PrivacyPolicyUrl, AppSession.Tap("Privacy Policy"));

                // The nine-character password has upper case, lower case and a symbol, so it
                // passes every rule in PasswordRules.
                var shown = Fill("cal@runners.club", "Cal Runner", "Cal", "Runner#42", "Runner#42");
                Assert.Contains("[phone] alert: Valid Registration: You are now registered. [ok]", shown);
                // Single also fails if more than one user with that email was stored.
                var user = session.Store.Users.Single(u => u.UserId == "cal@runners.club");
                Assert.Equal("Cal", user.Handle);

                // A successful registration returns to the login page, and the new account logs in
                // from there.
                Assert.IsType<LoginPage>(Phone.Page);
                AppSession.Type("Email", "cal@runners.club");
                AppSession.Type("Password", "Runner#42");
                AppSession.Tap("Login");
                Assert.IsType<HomePage>(Phone.Page);
                Assert.Equal(user.Id, App.UserModel.Id);
            }
        }

        /// <summary>
        /// Each row breaks or blanks one field and keeps the others valid, so the alert names that
        /// field's rule. The last four rows each break one password rule: six characters, no upper
        /// case, no lower case, and no symbol.
        /// </summary>
        [Theory]
        [InlineData("", "Dee Runner", "Dee", "Runner#42", "Runner#42", "Email must be entered.")]
        [InlineData("dee@example.com", "", "Dee", "Runner#42", "Runner#42", "User Name must be entered.")]
        [InlineData("dee@example.com", "Dee Runner", "", "Runner#42", "Runner#42", "Handle must be entered.")]
        [InlineData("dee@example.com", "Dee Runner", "Dee", "", "Runner#42", "Password must be entered.")]
        [InlineData("dee@example.com", "Dee Runner", "Dee", "Runner#42", "", "Repeat Password must be entered.")]
        [InlineData("dee@example.com", "Dee Runner", "Dee", "Runner#42", "Runner#43", "Password and Repeat Password Don't Match.")]
        [InlineData("dee.example.com", "Dee Runner", "Dee", "Runner#42", "Runner#42", "Email must be a valid email address.")]
        [InlineData("dee@example.com", "Dee Runner", "Dee", "Run#42", "Run#42", PasswordRules)]
        [InlineData("dee@example.com", "Dee Runner", "Dee", "runner#42", "runner#42", PasswordRules)]
        [InlineData("dee@example.com", "Dee Runner", "Dee", "RUNNER#42", "RUNNER#42", PasswordRules)]
        [InlineData("dee@example.com", "Dee Runner", "Dee", "RunnerAbc", "RunnerAbc", PasswordRules)]
        public void RegisterRefusesInvalidEntries(string email, string name, string handle, string password, string repeat, string message)
        {
            using (var session = new AppSession())
            {
                // The user count is taken before submitting, so an equal count afterwards means
                // nothing was stored.
                int users = session.Store.Users.Count;
                Phone.Start();
                AppSession.Tap("New here? Register");

                Assert.Contains("[phone] alert: Invalid Entry: " + message + " [ok]", Fill(email, name, handle, password, repeat));
                Assert.Equal(users, session.Store.Users.Count);
                Assert.IsType<RegisterPage>(Phone.Page);
            }
        }

        /// <summary>
        /// A single message covers all password rules, so any one broken rule produces this same
        /// text.
        /// </summary>
        const string PasswordRules = "Password must be:\nAt least 8 characters long\ncontain at least one upper-case letter\ncontain at least one lower-case letter\ncontain at least one symbol.";

        [Fact]
        public void ResetPasswordSendsTheEmailAndGoesBack()
        {
            using (var session = new AppSession())
            {
                session.Register("ann@example.com", "Ann");
                Phone.Start();
                AppSession.Tap("Forgot Password?");
                Assert.IsType<ResetPasswordPage>(Phone.Page);

                // An unknown email raises an error and keeps the reset page open, so the entry can
                // be retyped.
                AppSession.Type("Email", "nobody@example.com");
                Assert.Contains("[phone] alert: Error: No account has that e-mail. [ok]", AppSession.Tap("Reset Password"));
                Assert.IsType<ResetPasswordPage>(Phone.Page);

                AppSession.Type("Email", "ann@example.com");
                Assert.Contains("[phone] alert: Email Sent: An email has been sent. Go to the link in the email to reset your password. [ok]", AppSession.Tap("Reset Password"));
                // Store.Emails holds the text of each mail sent. The match checks the recipient
                // line and the reset wording.
                Assert.Contains(session.Store.Emails, e => e.StartsWith("E-mail to: ann@example.com") && e.Contains("password reset"));
                Assert.IsType<LoginPage>(Phone.Page);
            }
        }

        [Fact]
        public void ResetPasswordWithNoEmailIsRefused()
        {
            using (var session = new AppSession())
            {
                Phone.Start();
                AppSession.Tap("Forgot Password?");

                // Reset Password is tapped with the entry untouched, and no mail may be recorded.
                Assert.Contains("[phone] alert: Invalid Entry: Emails must be entered [ok]", AppSession.Tap("Reset Password"));
                Assert.Empty(session.Store.Emails);
                Assert.IsType<ResetPasswordPage>(Phone.Page);
            }
        }

        [Fact]
        public void AccountCallsToAnUnreachableServerAreReported()
        {
            using (var session = new AppSession())
            {
                Phone.Start();
                AppSession.Type("Email", "ann@example.com");
                AppSession.Type("Password", AppSession.Password);
                // WhileServerFails runs the tap while server calls fail and returns what was
                // shown. Only the alert's prefix is matched, because the failure text that follows
                // it is not fixed here.
                Assert.Contains("[phone] alert: Invalid Login: Login failed. ", AppSession.WhileServerFails(() => AppSession.Tap("Login"), true));
                // After the failed call, the view model's IsBusy is false again.
                Assert.False(((LoginViewModel)Phone.Page.BindingContext).IsBusy);

                AppSession.Tap("Forgot Password?");
                AppSession.Type("Email", "ann@example.com");
                Assert.Contains("[phone] alert: Error: ", AppSession.WhileServerFails(() => AppSession.Tap("Reset Password"), true));
                Assert.IsType<ResetPasswordPage>(Phone.Page);

                // The back command returns from the reset page to the login page, where the
                // register link is.
                AppSession.Do("back");
                AppSession.Tap("New here? Register");
                var shown = AppSession.WhileServerFails(() => Fill("dee@example.com", "Dee Runner", "Dee", "Runner#42", "Runner#42"), true);
                Assert.Contains("[phone] alert: Invalid Registration: Registration failed. ", shown);
                Assert.False(((RegisterViewModel)Phone.Page.BindingContext).IsBusy);
                // No user was registered earlier in this session, so an empty store shows that the
                // failed registration stored nothing.
                Assert.Empty(session.Store.Users);
            }
        }

        /// <summary>Types the register page's entries (an empty one is left empty) and taps Register.</summary>
        static string Fill(string email, string name, string handle, string password, string repeat)
        {
            // Entries are listed in form order. The returned string is what the Register tap
            // showed, including any alert.
            var entries = new[] { ("Email", email), ("User Name", name), ("Handle", handle), ("Password", password), ("Repeat Password", repeat) };
            foreach (var (placeholder, value) in entries.Where(e => e.Item2 != ""))
                AppSession.Type(placeholder, value);
            return AppSession.Tap("Register");
        }
    }
}
