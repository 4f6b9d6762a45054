/*
 * Checks where the app lands when it starts: login on a fresh device, home once a login is saved,
 * and login with an alert when the server cannot be reached.
 */
using System;
using System.Linq;
using PhoneHost;
using Xunit;
using Zallanix.Views;

namespace Zallanix.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewDeviceOpensLoginAndSavedLoginOpensHome()
        {
            using (var session = new AppSession())
            {
                session.Register("ann@example.com", "Ann");
                Phone.Start();
                Assert.IsType<LoginPage>(Phone.Page);
                // Settings and reward types are loaded at start, before anyone logs in.
                Assert.Equal(session.Store.Setting.PageSize, App.PageSize);
                Assert.Equal(session.Store.RewardTypes.Count, App.RewardTypes.Count);

                session.StartAndLogIn("ann@example.com");
                Assert.IsType<HomePage>(Phone.Page);

                // A second start reuses the saved login and also loads the advertisements.
                Phone.Start();
                Assert.IsType<HomePage>(Phone.Page);
                Assert.Equal(session.Store.Advertisements.Count, App.AdvertisementModels.Count);
            }
        }

        [Fact]
        public void UnreachableServerAtStartIsReportedAndOpensLogin()
        {
            using (var session = new AppSession())
            {
                Environment.SetEnvironmentVariable("ZALLANIX_API_URL", AppSession.UnreachableApiUrl);
                // Only output written after this point is searched, so earlier lines cannot
                // satisfy the check.
                int seen = Phone.Output.Count;
                Phone.Start();
                Assert.Contains(Phone.Output.Skip(seen), l => l.StartsWith("[phone] alert: Error: Initialization error: "));
                Assert.IsType<LoginPage>(Phone.Page);
            }
        }
    }
}
