/*
 * Checks the Events and Shopping tabs. Each event appears in the row numbered by its id, and the
 * register links, map pins, shopping buttons and ads open the URLs or places held in the store. A
 * failing server leaves the events list empty. TapInRow taps the item with a given text in a given
 * row, and First throws, failing the test, if none matches.
 */
using System.Linq;
using PhoneHost;
using Xunit;
using Zallanix.ViewModels;

namespace Zallanix.Tests
{
    public class EventsShoppingTests
    {
        static string TapInRow(int row, string text) => Phone.Execute($"tap {Phone.Screen().First(i => i.Row == row && i.Text == text).Number}");

        [Fact]
        public void EventsListedWithTheirLinksAndPlaces()
        {
            using (var session = new AppSession())
            {
                session.Register("ann@example.com", "Ann");
                session.StartAndLogIn("ann@example.com");
                AppSession.Do("tab Events");
                var screen = Phone.Screen();
                var events = session.Store.Events;
                foreach (var ev in events)
                    Assert.Contains(screen, i => i.Row == ev.Id && i.Text == ev.EventName);

                Assert.Contains("[phone] browser opens " + events[0].RegisterUrl, TapInRow(1, "Register"));
                // Row 1 is the first event. The maps text joins its name with its street, city,
                // state and country.
                Assert.Contains("[phone] maps opens River Run 10K: 100 River Rd, Wichita, KS, United States", TapInRow(1, "locationpinicon"));
                Assert.Contains("[phone] browser opens " + session.Store.Setting.ZallaNixRunningEventsUrl, AppSession.Tap("ZallaNix Events"));
            }
        }

        [Fact]
        public void EventsFromAFailingServerShowAnEmptyList()
        {
            using (var session = new AppSession())
            {
                session.Register("ann@example.com", "Ann");
                session.StartAndLogIn("ann@example.com");
                // The tab still opens while the server fails, and its view model ends with an
                // empty list.
                AppSession.WhileServerFails(() => AppSession.Do("tab Events"));
                var viewModel = Assert.IsType<EventsViewModel>(Phone.Page.BindingContext);
                Assert.Empty(viewModel.EventsViewModels);
            }
        }

        [Fact]
        public void ShoppingButtonsAndAdOpenTheirPages()
        {
            using (var session = new AppSession())
            {
                session.Register("ann@example.com", "Ann");
                session.StartAndLogIn("ann@example.com");
                AppSession.Do("tab Shopping");
                var setting = session.Store.Setting;
                Assert.Contains("[phone] browser opens " + setting.ShoppingShoesUrl, AppSession.Tap("shopshoe"));
                Assert.Contains("[phone] browser opens " + setting.ShoppingGearUrl, AppSession.Tap("shopgear"));
                Assert.Contains("[phone] browser opens " + setting.ShoppingAccessoriesUrl, AppSession.Tap("shopaccessories"));
                // The ad placed at shoppingad is shown as a picture, and tapping it opens the ad's
                // URL.
                var ad = session.Store.Advertisements.Single(a => a.Location == "shoppingad");
                Assert.Contains("[phone] browser opens " + ad.Url, AppSession.Tap("(picture)", "image button"));
            }
        }
    }
}
