/*
 * Backs the rewards page, which shows the point total, an optional advertisement and five
 * redemption tiers of 5000, 10000, 25000, 50000 and 100000 points. The constructor loads the ad
 * and the user's uncashed redemptions, then RefreshUI derives each tier's label, enabled and
 * visible flags from App.UserModel.TotalPoints and that list. A successful redeem call appends the
 * returned redemption, lowers the shared point total locally and runs RefreshUI again, so both
 * pieces of state must change before each refresh. The remaining commands navigate, open the ad
 * link or show an info dialog.
 */
using VellaVex;
using Zallanix.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Zallanix.ViewModels
{
    public class RewardsViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds redemptions that were issued but not yet cashed; a tier with an entry here shows
        /// its code instead of the redeem button. It is assigned in the constructor before the
        /// first RefreshUI, which reads it, and each successful redeem handler adds to it.
        /// </summary>
        List<RedemptionModel> UncashedRedemptionModels;

        ImageSource adImage;
        /// <summary>
        /// Stays null when no ad is configured for this page.
        /// </summary>
        public ImageSource AdImage
        {
            get => adImage;
            set
            {
                if (adImage == value) return;

                adImage = value;
                OnPropertyChanged(nameof(AdImage));
            }
        }

        string adUrl;
        public string AdUrl
        {
            get => adUrl;
            set
            {
                if (adUrl == value) return;

                adUrl = value;
                OnPropertyChanged(nameof(AdUrl));
            }
        }

        int totalPoints;
        /// <summary>
        /// Mirrors App.UserModel.TotalPoints, but only RefreshUI sets it, so changing the app total
        /// alone does not update the page.
        /// </summary>
        public int TotalPoints
        {
            get => totalPoints;
             set
            {
                if (totalPoints == value) return;

                totalPoints = value;
                OnPropertyChanged(nameof(TotalPoints));
            }
        }

        /// <summary>
        /// Each tier has the same three bound properties (Visible, Enabled and Label), and
        /// RefreshUI sets all three together.
        /// </summary>
        bool isRedeem5000Visible;
        public bool IsRedeem5000Visible
        {
            get => isRedeem5000Visible;
            set
            {
                if (isRedeem5000Visible == value) return;

                isRedeem5000Visible = value;
                OnPropertyChanged(nameof(IsRedeem5000Visible));
            }
        }
        bool isRedeem5000Enabled;
        public bool IsRedeem5000Enabled
        {
            get => isRedeem5000Enabled;
            set
            {
                if (isRedeem5000Enabled == value) return;

                isRedeem5000Enabled = value;
                OnPropertyChanged(nameof(IsRedeem5000Enabled));
            }
        }

        string redeem5000Label;
        public string Redeem5000Label
        {
            get => redeem5000Label;
            set
            {
                if (redeem5000Label == value) return;

                redeem5000Label = value;
                OnPropertyChanged(nameof(Redeem5000Label));
            }
        }

        bool isRedeem10000Visible;
        public bool IsRedeem10000Visible
        {
            get => isRedeem10000Visible;
            set
            {
                if (isRedeem10000Visible == value) return;

                isRedeem10000Visible = value;
                OnPropertyChanged(nameof(IsRedeem10000Visible));
            }
        }
        bool isRedeem10000Enabled;
        public bool IsRedeem10000Enabled
        {
            get => isRedeem10000Enabled;
            set
            {
                if (isRedeem10000Enabled == value) return;

                isRedeem10000Enabled = value;
                OnPropertyChanged(nameof(IsRedeem10000Enabled));
            }
        }

        string redeem10000Label;
        public string Redeem10000Label
        {
            get => redeem10000Label;
            set
            {
                if (redeem10000Label == value) return;

                redeem10000Label = value;
                OnPropertyChanged(nameof(Redeem10000Label));
            }
        }

        bool isRedeem25000Visible;
        public bool IsRedeem25000Visible
        {
            get => isRedeem25000Visible;
            set
            {
                if (isRedeem25000Visible == value) return;

                isRedeem25000Visible = value;
                OnPropertyChanged(nameof(IsRedeem25000Visible));
            }
        }
        bool isRedeem25000Enabled;
        public bool IsRedeem25000Enabled
        {
            get => isRedeem25000Enabled;
            set
            {
                if (isRedeem25000Enabled == value) return;

                isRedeem25000Enabled = value;
                OnPropertyChanged(nameof(IsRedeem25000Enabled));
            }
        }

        string redeem25000Label;
        public string Redeem25000Label
        {
            get => redeem25000Label;
            set
            {
                if (redeem25000Label == value) return;

                redeem25000Label = value;
                OnPropertyChanged(nameof(Redeem25000Label));
            }
        }


        bool isRedeem50000Visible;
        public bool IsRedeem50000Visible
        {
            get => isRedeem50000Visible;
            set
            {
                if (isRedeem50000Visible == value) return;

                isRedeem50000Visible = value;
                OnPropertyChanged(nameof(IsRedeem50000Visible));
            }
        }
        bool isRedeem50000Enabled;
        public bool IsRedeem50000Enabled
        {
            get => isRedeem50000Enabled;
            set
            {
                if (isRedeem50000Enabled == value) return;

                isRedeem50000Enabled = value;
                OnPropertyChanged(nameof(IsRedeem50000Enabled));
            }
        }

        string redeem50000Label;
        public string Redeem50000Label
        {
            get => redeem50000Label;
            set
            {
                if (redeem50000Label == value) return;

                redeem50000Label = value;
                OnPropertyChanged(nameof(Redeem50000Label));
            }
        }

        bool isRedeem100000Visible;
        public bool IsRedeem100000Visible
        {
            get => isRedeem100000Visible;
            set
            {
                if (isRedeem100000Visible == value) return;

                isRedeem100000Visible = value;
                OnPropertyChanged(nameof(IsRedeem100000Visible));
            }
        }
        bool isRedeem100000Enabled;
        public bool IsRedeem100000Enabled
        {
            get => isRedeem100000Enabled;
            set
            {
                if (isRedeem100000Enabled == value) return;

                isRedeem100000Enabled = value;
                OnPropertyChanged(nameof(IsRedeem100000Enabled));
            }
        }

        string redeem100000Label;
        public string Redeem100000Label
        {
            get => redeem100000Label;
            set
            {
                if (redeem100000Label == value) return;

                redeem100000Label = value;
                OnPropertyChanged(nameof(Redeem100000Label));
            }
        }

        public Command ProfileCommand { get; }
        public Command AddPhotoCommand { get; }

        public Command Redeem5000Command { get; }
        public Command Redeem10000Command { get; }
        public Command Redeem25000Command { get; }
        public Command Redeem50000Command { get; }
        public Command Redeem100000Command { get; }

        public Command RewardsInfoCommand { get; }
        public Command AdClickedCommand { get; }

        public RewardsViewModel()
        {
            // These routes are relative, so the shell pushes the profile or camera page on top of
            // this one.
            ProfileCommand = new Command(async () => await Shell.Current.GoToAsync("ProfilePage"));
            AddPhotoCommand = new Command(async () => await Shell.Current.GoToAsync("CameraPage"));

            // The typed parameter is passed through to the handler, which does not read it; each
            // tier handler uses only its own redemption type from StaticValues.
            Redeem5000Command = new Command<EventsViewModel>(async (obj) => await Redeem5000CommandClicked(obj));
            Redeem10000Command = new Command<EventsViewModel>(async (obj) => await Redeem10000CommandClicked(obj));
            Redeem25000Command = new Command<EventsViewModel>(async (obj) => await Redeem25000CommandClicked(obj));
            Redeem50000Command = new Command<EventsViewModel>(async (obj) => await Redeem50000CommandClicked(obj));
            Redeem100000Command = new Command<EventsViewModel>(async (obj) => await Redeem100000CommandClicked(obj));

            RewardsInfoCommand = new Command(RewardsInfoClicked);
            AdClickedCommand = new Command(OnAdClicked);

            // Location is lower-cased before comparison and only the first match is used; with no
            // match AdImage and AdUrl keep their null defaults.
            var adModel = App.AdvertisementModels.Where(x => x.Location.ToLower() == "rewardsad").FirstOrDefault();
            if (adModel != null)
            {
                // FromStream takes a factory, so a fresh MemoryStream over the same bytes is built
                // each time the image source is opened.
                AdImage = ImageSource.FromStream(() => new MemoryStream(adModel.Image));
                AdUrl = adModel.Url;
            }

            // This must come before RefreshUI, which searches this list for every tier.
            UncashedRedemptionModels = DataAccessModel.GetUncashedRedemptions(App.UserIdentifier);

            RefreshUI();
        }

        async void OnAdClicked(object obj)
        {
            // The command parameter is expected to be this page's view model: a null parameter
            // does nothing, and a non-null one is cast directly to RewardsViewModel.
            if (obj != null)
            {
                var rewardsViewModel = (RewardsViewModel)obj;

                try
                {
                    // SystemPreferred lets the platform pick the browser, and any exception from
                    // opening it is replaced by a generic alert.
                    await Browser.OpenAsync(rewardsViewModel.AdUrl, BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception)
                {
                    await App.Current.MainPage.DisplayAlert("Browser", "An error occurred opening browser.", "ok");
                }
            }
        }

        /// <summary>
        /// Shows a fixed information dialog; the parameter is unused.
        /// </summary>
        async void RewardsInfoClicked(object obj)
        {
            var message = "Rewards coupon codes expire after 7 days of issuance and will no longer appear.";

            await App.Current.MainPage.DisplayAlert("Rewards Info", message, "ok");
        }

        /// <summary>
        /// Recomputes the fifteen tier properties plus TotalPoints from shared state only, so
        /// repeated calls with unchanged state give the same result.
        /// </summary>
        void RefreshUI()
        {
            // A null total counts as 0, which hides every tier that has no pending code.
            TotalPoints = App.UserModel.TotalPoints ?? 0;

            // For each tier, a pending code keeps the tier visible but disabled and shows the code
            // as its label; without one, the tier is visible and enabled only once the total
            // reaches its threshold. Example: with 12000 points and no codes, 5000 and 10000 show
            // Redeem Now and are enabled, and 25000 and above are hidden. After redeeming 10000
            // the total is 2000, so 10000 stays visible with its code and disabled, while 5000 is
            // hidden.
            var redemptionModel5000 = UncashedRedemptionModels.Where(x=> x.RedemptionType == VellaVex.StaticValues.FiveThousand).FirstOrDefault();
            Redeem5000Label = redemptionModel5000 == null ? "Redeem Now" : redemptionModel5000.RedemptionCode;
            IsRedeem5000Enabled = TotalPoints >= 5000 && redemptionModel5000 == null;
            IsRedeem5000Visible = TotalPoints >= 5000 || redemptionModel5000 != null;

            var redemptionModel10000 = UncashedRedemptionModels.Where(x => x.RedemptionType == VellaVex.StaticValues.TenThousand).FirstOrDefault();
            Redeem10000Label = redemptionModel10000 == null ? "Redeem Now" : redemptionModel10000.RedemptionCode;
            IsRedeem10000Enabled = TotalPoints >= 10000 && redemptionModel10000 == null;
            IsRedeem10000Visible = TotalPoints >= 10000 || redemptionModel10000 != null;


            var redemptionModel25000 = UncashedRedemptionModels.Where(x => x.RedemptionType == VellaVex.StaticValues.TwentyFiveThousand).FirstOrDefault();
            Redeem25000Label = redemptionModel25000 == null ? "Redeem Now" : redemptionModel25000.RedemptionCode;
            IsRedeem25000Enabled = TotalPoints >= 25000 && redemptionModel25000 == null;
            IsRedeem25000Visible = TotalPoints >= 25000 || redemptionModel25000 != null;

            var redemptionModel50000 = UncashedRedemptionModels.Where(x => x.RedemptionType == VellaVex.StaticValues.FiftyThousand).FirstOrDefault();
            Redeem50000Label = redemptionModel50000 == null ? "Redeem Now" : redemptionModel50000.RedemptionCode;
            IsRedeem50000Enabled = TotalPoints >= 50000 && redemptionModel50000 == null;
            IsRedeem50000Visible = TotalPoints >= 50000 || redemptionModel50000 != null;

            var redemptionModel100000 = UncashedRedemptionModels.Where(x => x.RedemptionType == VellaVex.StaticValues.OneHundredThousand).FirstOrDefault();
            Redeem100000Label = redemptionModel100000 == null ? "Redeem Now" : redemptionModel100000.RedemptionCode;
            IsRedeem100000Enabled = TotalPoints >= 100000 && redemptionModel100000 == null;
            IsRedeem100000Visible = TotalPoints >= 100000 || redemptionModel100000 != null;
        }

        async Task Redeem5000CommandClicked(object obj)
        {

            // The tier's StaticValues constant is the only input; on a non-success status nothing
            // changes and no alert is shown.
            var resultModel = await DataAccessModel.AddRedemption(VellaVex.StaticValues.FiveThousand);
            if (resultModel.StatusCode == StaticValues.Success)
            {
                // Adding the returned model before RefreshUI makes this tier show its new code and
                // stay disabled instead of offering Redeem Now again.
                UncashedRedemptionModels.Add(resultModel);

                // The total is lowered locally rather than re-read, with null treated as 0; for
                // example, 7000 becomes 2000, which leaves the 5000 tier visible only through its
                // new code.
                App.UserModel.TotalPoints = (App.UserModel.TotalPoints ?? 0) - 5000;
                // Refreshing recomputes all five tiers, not just this one, since a lower total can
                // hide or disable other tiers that have no code.
                RefreshUI();

                // The alert comes after the refresh, so the page already shows the code behind the
                // dialog.
                await App.Current.MainPage.DisplayAlert("Points Redeemed", "Your point have been redeemed!", "ok");
            }
        }
        /// <summary>
        /// Same flow as the 5000 tier, with the TenThousand type and a 10000-point deduction.
        /// </summary>
        async Task Redeem10000CommandClicked(object obj)
        {
            var resultModel = await DataAccessModel.AddRedemption(VellaVex.StaticValues.TenThousand);
            if (resultModel.StatusCode == StaticValues.Success)
            {
                UncashedRedemptionModels.Add(resultModel);

                App.UserModel.TotalPoints = (App.UserModel.TotalPoints ?? 0) - 10000;
                RefreshUI();

                await App.Current.MainPage.DisplayAlert("Points Redeemed", "Your point have been redeemed!", "ok");
            }
        }
        /// <summary>
        /// Same flow as the 5000 tier, with the TwentyFiveThousand type and a 25000-point
        /// deduction.
        /// </summary>
        async Task Redeem25000CommandClicked(object obj)
        {
            var resultModel = await DataAccessModel.AddRedemption(VellaVex.StaticValues.TwentyFiveThousand);
            if (resultModel.StatusCode == StaticValues.Success)
            {
                UncashedRedemptionModels.Add(resultModel);

                App.UserModel.TotalPoints = (App.UserModel.TotalPoints ?? 0) - 25000;
                RefreshUI();

                await App.Current.MainPage.DisplayAlert("Points Redeemed", "Your point have been redeemed!", "ok");
            }
        }
        /// <summary>
        /// Same flow as the 5000 tier, with the FiftyThousand type and a 50000-point deduction.
        /// </summary>
        async Task Redeem50000CommandClicked(object obj)
        {
            var resultModel = await DataAccessModel.AddRedemption(VellaVex.StaticValues.FiftyThousand);
            if (resultModel.StatusCode == StaticValues.Success)
            {
                UncashedRedemptionModels.Add(resultModel);

                App.UserModel.TotalPoints = (App.UserModel.TotalPoints ?? 0) - 50000;
                RefreshUI();

                await App.Current.MainPage.DisplayAlert("Points Redeemed", "Your point have been redeemed!", "ok");
            }
        }
        /// <summary>
        /// Same flow as the 5000 tier, with the OneHundredThousand type; redeeming from exactly
        /// 100000 leaves 0, so only tiers holding pending codes stay visible.
        /// </summary>
        async Task Redeem100000CommandClicked(object obj)
        {
            var resultModel = await DataAccessModel.AddRedemption(VellaVex.StaticValues.OneHundredThousand);
            if (resultModel.StatusCode == StaticValues.Success)
            {
                UncashedRedemptionModels.Add(resultModel);

                App.UserModel.TotalPoints = (App.UserModel.TotalPoints ?? 0) - 100000;
                RefreshUI();

                await App.Current.MainPage.DisplayAlert("Points Redeemed", "Your point have been redeemed!", "ok");
            }
        }
    }
}
