using Plugin.Media;
using Plugin.Media.Abstractions;
using Zallanix.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PostsPage : ContentPage
    {
        public PostsPageViewModel ViewModel { get; set; }

        public PostsPage(PostsPageViewModel viewModel)
        {
            InitializeComponent();

            ViewModel = viewModel;

            this.BindingContext = ViewModel;
        }

        public void RecentPostItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Passes the appearing item to the view model, which can decide whether to load the
            // next page.
            ViewModel.RecentItemAppearingCommand.Execute(e.Item);
        }

        public void FriendsPostItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            ViewModel.FriendsItemAppearingCommand.Execute(e.Item);
        }

        public void OnRecentButtonClicked(object sender, EventArgs args)
        {
            // Both lists share grid row 1, so the two sections are not strictly exclusive: this
            // toggles only the recent list, and the buddies state stays as it was.
            if(ViewModel.RecentPicsVisible)
            {
                ViewModel.RecentPicsVisible = false;
                // Down and right arrows overlay the same cell and are both wired to this handler;
                // exactly one must be visible or taps land on the wrong glyph.
                RecentDownArrow.IsVisible = false;
                RecentRightArrow.IsVisible = true;
            }
            else
            {
                ViewModel.RecentPicsVisible = true;
                RecentDownArrow.IsVisible = true;
                RecentRightArrow.IsVisible = false;
            }
        }

        public void OnBuddiesButtonClicked(object sender, EventArgs args)
        {
            // The buddies list starts hidden, matching the arrow defaults in XAML.
            if (ViewModel.FriendsPicsVisible)
            {
                ViewModel.FriendsPicsVisible = false;
                BuddiesDownArrow.IsVisible = false;
                BuddiesRightArrow.IsVisible = true;
            }
            else
            {
                ViewModel.FriendsPicsVisible = true;
                BuddiesDownArrow.IsVisible = true;
                BuddiesRightArrow.IsVisible = false;
            }
        }
    }
}
