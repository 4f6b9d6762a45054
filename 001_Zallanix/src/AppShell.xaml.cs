/*
 * Sets up the app's Shell by building its layout, mapping route names to page types for
 * string-based navigation, and then opening the tab bar on its home tab.
 */
using Zallanix.Views;
using Xamarin.Forms;
using Zallanix.Models;
using Zallanix.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace Zallanix
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        public AppShell()
        {
            // Must run first: it builds the Shell's elements, including MainTabBar and
            // MainTabBarHomeTab used below.
            InitializeComponent();

            // Each registered name lets Shell navigation create that page on demand. Navigation
            // strings must match these names exactly.
            Routing.RegisterRoute("LoginPage", typeof(LoginPage));

            Routing.RegisterRoute("RegisterPage", typeof(RegisterPage));

            Routing.RegisterRoute("CameraPage", typeof(CameraPage));

            Routing.RegisterRoute("ProfilePage", typeof(ProfilePage));

            Routing.RegisterRoute("PostDetailPage", typeof(PostDetailPage));

            Routing.RegisterRoute("UpdateProfilePage", typeof(UpdateProfilePage));

            Routing.RegisterRoute("MapPage", typeof(MapPage));

            Routing.RegisterRoute("SettingsPage", typeof(SettingsPage));

            Routing.RegisterRoute("FriendsPage", typeof(FriendsPage));

            Routing.RegisterRoute("AddFriendsPage", typeof(AddFriendsPage));
           
            Routing.RegisterRoute("InvitePage", typeof(InvitePage));

            Routing.RegisterRoute("PicsPage", typeof(PicsPage));

            Routing.RegisterRoute("ProfileDetailPage", typeof(ProfileDetailPage));

            Routing.RegisterRoute("ResetPasswordPage", typeof(ResetPasswordPage));

            // Chooses the tab shown at startup.
            this.MainTabBar.CurrentItem = MainTabBarHomeTab;
        }
    }
}
