/*
 * Checks the rewards tab against points earned from seeded posts and from coupons made on the
 * server. EarnPoints adds shirt-wearing ultra marathon posts straight to the store, and then the
 * user logs in. OpenRewards switches tabs and hands back the page's view model, so its totals and
 * the state of each level's button can be read directly. The first test redeems through the
 * screen. The second makes coupons through the API and starts the app again so it reloads them.
 */
using System.Linq;
using PhoneHost;
using VellaVex;
using Xunit;
using Zallanix.ViewModels;

namespace Zallanix.Tests
{
    public class RewardsTests
    {
        /// <summary>Posts of an ultra marathon in the shirt, (50 + 3000) x 2 = 6100 points each.</summary>
        static void EarnPoints(AppSession session, int userId, int posts)
        {
            for (int i = 0; i < posts; i++)
                session.AddPhoto(userId, "Ultra", 5, rewardCode: StaticValues.UltraMarathon, shirt: true);
        }

        /// <summary>
        /// Returns the binding context of whichever page the Rewards tab shows, so callers read the
        /// values as they are currently bound.
        /// </summary>
        static RewardsViewModel OpenRewards()
        {
            AppSession.Do("tab Rewards");
            return (RewardsViewModel)Phone.Page.BindingContext;
        }

        [Fact]
        public void RedeemingShowsCouponAndLowersPoints()
        {
            using (var session = new AppSession())
            {
                int id = session.Register("ann@example.com", "Ann");
                EarnPoints(session, id, 1);
                session.StartAndLogIn("ann@example.com");
                var rewards = OpenRewards();
                Assert.Equal(6100, rewards.TotalPoints);
                // 6100 points is below 10000, so that level stays hidden.
                Assert.False(rewards.IsRedeem10000Visible);

                Assert.Contains("Rewards Info: Rewards coupon codes expire after 7 days", AppSession.Tap("questionmarkyellow"));
                var ad = session.Store.Advertisements.Single(a => a.Location == "rewardsad");
                // The rewards advertisement is an unlabelled image button, and tapping it opens
                // the ad's stored URL.
                Assert.Contains("[phone] browser opens " + ad.Url, AppSession.Tap("(picture)", "image button"));

                Assert.Contains("alert: Points Redeemed", AppSession.Tap("Redeem Now"));
                var redemption = session.Store.Redemptions.Single();
                // Redeeming records one 5000-point coupon for the user.
                Assert.Equal((id, StaticValues.FiveThousand, 5000), (redemption.UserId, redemption.RedemptionType, redemption.PointsRedeemed));
                var code = Phone.Screen().Single(i => i.Text == redemption.RedemptionCode);
                // The coupon code appears disabled where the Redeem Now button was. 6100 - 5000
                // leaves 1100 points in both the app and the store.
                Assert.False(code.Enabled);
                Assert.DoesNotContain(Phone.Screen(), i => i.Text == "Redeem Now");
                Assert.Equal(1100, rewards.TotalPoints);
                Assert.Equal(1100, session.Store.TotalPoints(id));
            }
        }

        [Fact]
        public void LevelsFollowPointsAndUncashedCoupons()
        {
            using (var session = new AppSession())
            {
                int id = session.Register("ann@example.com", "Ann");
                EarnPoints(session, id, 4);
                session.StartAndLogIn("ann@example.com");
                var rewards = OpenRewards();
                // Four posts of 6100 give 24400, which is enough for the 5000 and 10000 levels but
                // not for 25000.
                Assert.Equal(24400, rewards.TotalPoints);
                Assert.Equal((true, true, "Redeem Now"), (rewards.IsRedeem5000Visible, rewards.IsRedeem5000Enabled, rewards.Redeem5000Label));
                Assert.Equal((true, true, "Redeem Now"), (rewards.IsRedeem10000Visible, rewards.IsRedeem10000Enabled, rewards.Redeem10000Label));
                Assert.False(rewards.IsRedeem25000Visible || rewards.IsRedeem50000Visible || rewards.IsRedeem100000Visible);

                // Coupons made elsewhere leave 9400 points: the 5000 one with enough points to spare,
                // the 10000 one below its points.
                var five = session.Call<RedemptionModel>("AddRedemption", new RedemptionModel { UserId = id, RedemptionType = StaticValues.FiveThousand });
                var ten = session.Call<RedemptionModel>("AddRedemption", new RedemptionModel { UserId = id, RedemptionType = StaticValues.TenThousand });
                // Starting the app again reloads the points and the coupons that were made outside
                // it.
                Phone.Start();
                rewards = OpenRewards();
                Assert.Equal(9400, rewards.TotalPoints);
                // A level with an uncashed coupon stays visible but disabled, and its label is
                // replaced by the coupon code.
                Assert.Equal((true, false, five.RedemptionCode), (rewards.IsRedeem5000Visible, rewards.IsRedeem5000Enabled, rewards.Redeem5000Label));
                Assert.Equal((true, false, ten.RedemptionCode), (rewards.IsRedeem10000Visible, rewards.IsRedeem10000Enabled, rewards.Redeem10000Label));
                Assert.False(rewards.IsRedeem25000Visible);
                Assert.Contains(Phone.Screen(), i => i.Text == ten.RedemptionCode);
            }
        }
    }
}
