/*
 * Code-behind for a page showing two photo-post feeds, a recent list and a friends list, that the
 * user switches between with two tab buttons. Both lists get their cells from CreatePostCell,
 * which builds each cell in code and binds it to one item view model. OnAppearing fills the shared
 * page view model once, while _refresh is set, then on later appearances only restores the tab
 * stored in App.PostTypeDisplayed. The ItemAppearing handlers load more posts when the last item
 * scrolls into view. OnInviteFriendClicked adds or removes a buddy invite through DataAccessModel.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zallanix.ViewModels;
using VellaVex;
using Zallanix.Models;

namespace Zallanix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PostsPage : ContentPage
	{
        /// <summary>
        /// Holds the feed lists, paging cursors and list visibility flags; the list items are
        /// PostsViewModel instances too. The Set*UI methods write to it, so it must be non-null
        /// before either runs.
        /// </summary>
        private PostsViewModel _postsViewModel;
        /// <summary>
        /// True until the first successful load in OnAppearing; an exception before it is cleared
        /// leaves it true, so the next appearance tries the load again.
        /// </summary>
        private bool _refresh;
		
		public PostsPage()
		{
			InitializeComponent();

            // Both lists share one factory, so every post cell has the same layout whichever feed
            // it belongs to.
            RecentPostsListView.ItemTemplate = new DataTemplate(CreatePostCell);
            FriendsPostsListView.ItemTemplate = new DataTemplate(CreatePostCell);

            _refresh = true;
		}
       
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                if (_postsViewModel == null)
                {
                    _postsViewModel = new PostsViewModel();
                }

                // Runs on every appearance, before the refresh check, which is why a view model is
                // created just above when none exists yet.
                _postsViewModel.UpdatePostFromDetail();

                if (_refresh)
                {
                    IsBusy = true;

                    // A refresh replaces the view model and starts both feeds from offset 0.
                    // BindingContext is only switched once both loads have finished.
                    _postsViewModel = new PostsViewModel();
                    await _postsViewModel.GetFriendsPhotos(App.UserIdentifier, 0);
                    await _postsViewModel.GetRecentPhotos(App.UserIdentifier, 0);

                    BindingContext = _postsViewModel;

                    _refresh = false;
                    IsBusy = false;
                    // Called after BindingContext is set, so the first load always shows the
                    // recent tab.
                    SetRecentUI();
                }
                else
                {
                    // "B" is written by SetBuddiesUI and "R" by SetRecentUI. Any other value shows
                    // the recent tab.
                    if (App.PostTypeDisplayed == "B")
                    {
                        SetBuddiesUI();
                    }
                    else
                    {
                        SetRecentUI();
                    }
                }
            }
            catch(Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        void OnBuddiesButtonClicked(object sender, EventArgs e)
        {
            SetBuddiesUI();
        }

        /// <summary>
        /// The active tab gets a white background, no border and a down arrow; the inactive one
        /// gets the yellow colour, a 1-unit border and a right arrow. The two flags on the view
        /// model choose which feed is shown, and the stored "B" is read back on the next
        /// appearance.
        /// </summary>
        void SetBuddiesUI()
        {
            App.PostTypeDisplayed = "B";
            BuddiesButton.BackgroundColor = Color.FromHex("#ffffff");
            BuddiesButton.BorderWidth = 0;
            BuddiesDownArrow.IsVisible = true;
            BuddiesRightArrow.IsVisible = false;
            RecentButton.BackgroundColor = Color.FromHex("#f0e71e");
            RecentButton.BorderWidth = 1;
            RecentDownArrow.IsVisible = false;
            RecentRightArrow.IsVisible = true;
            _postsViewModel.FriendsPicsVisible = true;
            _postsViewModel.RecentPicsVisible = false;
        }

        void OnRecentButtonClicked(object sender, EventArgs e)
        {
            SetRecentUI();
        }

        /// <summary>
        /// Mirror image of SetBuddiesUI, with the two buttons' roles swapped and "R" stored.
        /// </summary>
        void SetRecentUI()
        {
            App.PostTypeDisplayed = "R";
            BuddiesButton.BackgroundColor = Color.FromHex("#f0e71e");
            BuddiesButton.BorderWidth = 1;
            BuddiesDownArrow.IsVisible = false;
            BuddiesRightArrow.IsVisible = true;
            RecentButton.BackgroundColor = Color.FromHex("#ffffff");
            RecentButton.BorderWidth = 0;
            RecentDownArrow.IsVisible = true;
            RecentRightArrow.IsVisible = false;
            _postsViewModel.FriendsPicsVisible = false;
            _postsViewModel.RecentPicsVisible = true;
        }

        async void FriendsPostItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // The item is the bound PostsViewModel of the cell; the cast gives null for any other
            // type, and null never equals the last list item.
            PostsViewModel posts = e.Item as PostsViewModel;

            // Loads the next page only when the final item of the friends list appears, passing
            // LastFriendPhotoId as the cursor. For example, with 20 items loaded, the 20th
            // appearing starts the fetch. A list of exactly one item never pages.
            if (_postsViewModel.FriendsPicsViewModels.Last() == posts && _postsViewModel.FriendsPicsViewModels.Count() != 1)
            {
                await _postsViewModel.GetFriendsPhotos(App.UserIdentifier, _postsViewModel.LastFriendPhotoId);
            }
        }

        async void RecentPostItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            PostsViewModel posts = e.Item as PostsViewModel;

            // Same paging rule as the friends list, using the recent list and LastRecentPhotoId.
            if (_postsViewModel.RecentPicsViewModels.Last() == posts && _postsViewModel.RecentPicsViewModels.Count() != 1)
            {
                await _postsViewModel.GetRecentPhotos(App.UserIdentifier, _postsViewModel.LastRecentPhotoId);
            }
        }

        /// <summary>
        /// Toggles the invite for the post's author. The item arrives through the button's
        /// CommandParameter, which CreatePostCell binds to the item itself. If IsInvited is false
        /// an invite is added, otherwise it is deleted. The UI changes only when the returned
        /// StatusCode equals StaticValues.Success.
        /// </summary>
        async void OnInviteFriendClicked(object sender, EventArgs args)
        {
            UserInviteModel userInviteModel = new UserInviteModel{ StatusCode = StaticValues.Unknown };
            ImageButton button = (ImageButton)sender;
            PostsViewModel postsViewModel = (PostsViewModel)button.CommandParameter;

            if (postsViewModel != null)
            {
                if (!postsViewModel.IsInvited)
                {
                    userInviteModel = new UserInviteModel { UserId = postsViewModel.UserId, InviterUserId = App.UserIdentifier, UserName = App.UserId, CreateDate = DateTime.Now, CreateUser = App.UserId };
                    userInviteModel = await DataAccessModel.AddUserInviteAsync(userInviteModel);

                    if (userInviteModel.StatusCode == StaticValues.Success)
                    {  
                        // Every recent-list post by the same user gets the new IsInvited value, so
                        // a later tap on any of them takes the delete path. The list is copied
                        // with ToList before the loop.
                        foreach (PostsViewModel _post in _postsViewModel.RecentPicsViewModels.Where(p => p.UserId == postsViewModel.UserId).ToList())
                        {
                            _post.IsInvited = true;
                        }

                        // Only the tapped item's button image changes to the "on" picture.
                        postsViewModel.AddBuddyImage = "addbuddyon.png";
                    }      
                }
                else
                {
                    userInviteModel = new UserInviteModel { UserId = postsViewModel.UserId, InviterUserId = App.UserIdentifier };
                    userInviteModel = await DataAccessModel.DeleteUserInviteAsync(userInviteModel);

                    if (userInviteModel.StatusCode == StaticValues.Success)
                    {
                        foreach (PostsViewModel _post in _postsViewModel.RecentPicsViewModels.Where(p => p.UserId == postsViewModel.UserId).ToList())
                        {
                            _post.IsInvited = false;
                        }

                        // Only the tapped item's button image goes back to the plain picture.
                        postsViewModel.AddBuddyImage = "addbuddy.png";
                    }
                }
            }
            else
            {
                userInviteModel.StatusCode = 100;
                userInviteModel.StatusMessage = "No network connection";
            }
        }

        /// <summary>
        /// Builds the cell as a four-row grid: photo, navbar, description and ratings. The height
        /// of each row after the photo row is bound to an item property, so an item can resize or
        /// collapse those rows. Every binding path resolves against the item behind the cell.
        /// </summary>
        private ViewCell CreatePostCell()
        {
            var grid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 0
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(CreateBoundRow("NavbarHeight"));
            grid.RowDefinitions.Add(CreateBoundRow("DescriptionHeight"));
            grid.RowDefinitions.Add(CreateBoundRow("RatingsBarHeight"));
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var photoButton = new ImageButton { Aspect = Aspect.AspectFill };
            Grid.SetRow(photoButton, 0);
            photoButton.SetBinding(VisualElement.HeightRequestProperty, "ImageHeight");
            photoButton.SetBinding(ImageButton.SourceProperty, "Photo");
            photoButton.SetBinding(ImageButton.CommandProperty, "PostDetailCommand");
            // The "." path passes the item itself to PostDetailCommand. The description tap below
            // does the same.
            photoButton.SetBinding(ImageButton.CommandParameterProperty, ".");
            grid.Children.Add(photoButton);

            var navbar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 0)
            };
            Grid.SetRow(navbar, 1);
            // This one flag also hides the description and the ratings bar.
            navbar.SetBinding(VisualElement.IsVisibleProperty, "DisplayNavbar");
            navbar.SetBinding(VisualElement.HeightRequestProperty, "NavbarHeight");

            var handleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)FindResource("Labelfont"),
                TextColor = (Color)FindResource("Primary"),
                FontSize = 17,
                Margin = new Thickness(0, 10, 0, 0)
            };
            handleLabel.SetBinding(Label.TextProperty, "Handle");
            navbar.Children.Add(handleLabel);

            // Four equal star-width columns, left to right: cheer count, cheers button, map button
            // and add-buddy button.
            var actionsGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 5, 0, 0)
            };
            actionsGrid.RowDefinitions.Add(CreateBoundRow("NavbarHeight"));
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var acknowledgeCountLabel = new Label
            {
                Style = (Style)FindResource("Labelfont"),
                TextColor = (Color)FindResource("Primary"),
                FontSize = 17,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(acknowledgeCountLabel, 0);
            Grid.SetColumn(acknowledgeCountLabel, 0);
            acknowledgeCountLabel.SetBinding(Label.TextProperty, "AcknowledgeCount");
            actionsGrid.Children.Add(acknowledgeCountLabel);

            var cheersButton = new ImageButton
            {
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(cheersButton, 0);
            Grid.SetColumn(cheersButton, 1);
            cheersButton.SetBinding(ImageButton.SourceProperty, "CheersImage");
            cheersButton.SetBinding(ImageButton.CommandProperty, "AcknowledgePhotoCommand");
            cheersButton.SetBinding(ImageButton.CommandParameterProperty, ".");
            // Bound after the command and its parameter, which would otherwise enable the button
            // again, so that the own post's cheer stays off.
            cheersButton.SetBinding(VisualElement.IsEnabledProperty, "AddCheersEnabled");
            actionsGrid.Children.Add(cheersButton);

            var mapButton = new ImageButton
            {
                Source = "locationpinicon",
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(mapButton, 0);
            Grid.SetColumn(mapButton, 2);
            mapButton.SetBinding(ImageButton.CommandProperty, "OpenMapCommand");
            mapButton.SetBinding(ImageButton.CommandParameterProperty, ".");
            actionsGrid.Children.Add(mapButton);

            var addBuddyButton = new ImageButton { BackgroundColor = Color.Transparent };
            Grid.SetRow(addBuddyButton, 0);
            Grid.SetColumn(addBuddyButton, 3);
            addBuddyButton.SetBinding(ImageButton.SourceProperty, "AddBuddyImage");
            // Uses a Clicked handler in the page rather than a bound command. The CommandParameter
            // binding only carries the item to OnInviteFriendClicked.
            addBuddyButton.Clicked += OnInviteFriendClicked;
            addBuddyButton.SetBinding(ImageButton.CommandParameterProperty, ".");
            addBuddyButton.SetBinding(VisualElement.IsEnabledProperty, "AddBuddyEnabled");
            addBuddyButton.SetBinding(VisualElement.IsVisibleProperty, "AddBuddyVisible");
            actionsGrid.Children.Add(addBuddyButton);

            navbar.Children.Add(actionsGrid);
            grid.Children.Add(navbar);

            var descriptionLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = 15,
                TextColor = (Color)FindResource("Primary"),
                Margin = new Thickness(10, 10, 10, 0)
            };
            Grid.SetRow(descriptionLabel, 2);
            descriptionLabel.SetBinding(Label.TextProperty, "MoreDescription");
            descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, "DisplayNavbar");
            var descriptionTap = new TapGestureRecognizer();
            descriptionTap.SetBinding(TapGestureRecognizer.CommandProperty, "PostDetailCommand");
            descriptionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            descriptionLabel.GestureRecognizers.Add(descriptionTap);
            grid.Children.Add(descriptionLabel);

            var ratingsBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 12)
            };
            Grid.SetRow(ratingsBar, 3);
            ratingsBar.SetBinding(VisualElement.IsVisibleProperty, "DisplayNavbar");
            // A fixed icon followed by five stars, each bound to its own visibility flag, so the
            // item decides how many stars show.
            ratingsBar.Children.Add(new Image { Source = "raterunnericon" });
            ratingsBar.Children.Add(CreateStar("Star1Isvisible"));
            ratingsBar.Children.Add(CreateStar("Star2Isvisible"));
            ratingsBar.Children.Add(CreateStar("Star3Isvisible"));
            ratingsBar.Children.Add(CreateStar("Star4Isvisible"));
            ratingsBar.Children.Add(CreateStar("Star5Isvisible"));
            grid.Children.Add(ratingsBar);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Gives each row a height bound to a property path. The property must supply a GridLength
        /// for the row to size from it.
        /// </summary>
        private static RowDefinition CreateBoundRow(string path)
        {
            var row = new RowDefinition();
            row.SetBinding(RowDefinition.HeightProperty, path);
            return row;
        }

        private static Image CreateStar(string visibilityPath)
        {
            var star = new Image { Source = "yellowstar.png" };
            star.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            return star;
        }

        /// <summary>
        /// Looks in the page's own resources first and falls back to the application dictionary.
        /// That indexer throws if the key is missing there too.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
