using System.Net.Http;
using Newtonsoft.Json;
using Plugin.FacebookClient;
using Zallanix.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zallanix.Views
{
    public partial class PostsPage : ContentPage
    {
        private ViewCell CreatePostCell()
        {
            var cell = new ViewCell();

            // Rows are photo, navbar, description and ratings bar; only the photo row is
            // star-sized, so it absorbs whatever height the three bound rows leave.
            var postGrid = new Grid();
            postGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // Row heights bind to the post item, so each post can size or collapse its own navbar,
            // description and ratings rows.
            postGrid.RowDefinitions.Add(BoundRow("NavbarHeight"));
            postGrid.RowDefinitions.Add(BoundRow("DescriptionHeight"));
            postGrid.RowDefinitions.Add(BoundRow("RatingsBarHeight"));
            postGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var photoButton = new ImageButton { Aspect = Aspect.AspectFill };
            Grid.SetRow(photoButton, 0);
            photoButton.SetBinding(VisualElement.HeightRequestProperty, "ImageHeight");
            photoButton.SetBinding(ImageButton.SourceProperty, "Photo");
            photoButton.SetBinding(ImageButton.CommandProperty, "PostDetailCommand");
            // "." passes the whole bound post as the parameter, so the page-level commands know
            // which post was tapped.
            photoButton.SetBinding(ImageButton.CommandParameterProperty, ".");
            postGrid.Children.Add(photoButton);

            var navbar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 0)
            };
            Grid.SetRow(navbar, 1);
            // Hiding the navbar does not shrink row 1; its height still follows NavbarHeight
            // through the row binding.
            navbar.SetBinding(VisualElement.IsVisibleProperty, "DisplayNavbar");
            navbar.SetBinding(VisualElement.HeightRequestProperty, "NavbarHeight");

            var handleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)FindResource("Labelfont"),
                TextColor = (Color)FindResource("Primary"),
                FontSize = 17
            };
            handleLabel.SetBinding(Label.TextProperty, "Handle");
            navbar.Children.Add(handleLabel);

            // The three equal star columns keep the count, cheers and map controls evenly spaced
            // at the end of the navbar.
            var actionsGrid = new Grid { HorizontalOptions = LayoutOptions.End };
            actionsGrid.RowDefinitions.Add(BoundRow("NavbarHeight"));
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var cheersCountLabel = new Label
            {
                Style = (Style)FindResource("Labelfont"),
                TextColor = (Color)FindResource("Primary"),
                FontSize = 17,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(cheersCountLabel, 0);
            Grid.SetColumn(cheersCountLabel, 0);
            cheersCountLabel.SetBinding(Label.TextProperty, "AcknowledgeCount");
            actionsGrid.Children.Add(cheersCountLabel);

            var cheersButton = new ImageButton
            {
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(cheersButton, 0);
            Grid.SetColumn(cheersButton, 1);
            cheersButton.SetBinding(ImageButton.SourceProperty, "CheersImage");
            cheersButton.SetBinding(ImageButton.CommandProperty, "AcknowledgePhotoCommand");
            // Binding IsEnabled lets each post turn off its own cheers button.
            cheersButton.SetBinding(VisualElement.IsEnabledProperty, "AddCheersEnabled");
            cheersButton.SetBinding(ImageButton.CommandParameterProperty, ".");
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

            navbar.Children.Add(actionsGrid);
            postGrid.Children.Add(navbar);

            var descriptionLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = 15,
                TextColor = (Color)FindResource("Primary"),
                Margin = new Thickness(10, 0, 10, 0)
            };
            Grid.SetRow(descriptionLabel, 2);
            descriptionLabel.SetBinding(Label.TextProperty, "MoreDescription");
            // The description and ratings bar share the navbar's DisplayNavbar flag, so all three
            // show or hide together.
            descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, "DisplayNavbar");
            var descriptionTap = new TapGestureRecognizer();
            // Tapping the description runs the same command as tapping the photo, with the same
            // post as parameter.
            descriptionTap.SetBinding(TapGestureRecognizer.CommandProperty, "PostDetailCommand");
            descriptionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            descriptionLabel.GestureRecognizers.Add(descriptionTap);
            postGrid.Children.Add(descriptionLabel);

            var ratingsBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 12)
            };
            Grid.SetRow(ratingsBar, 3);
            ratingsBar.SetBinding(VisualElement.IsVisibleProperty, "DisplayNavbar");
            // The icon stays visible while each of the five stars shows only when its own flag is
            // true, so a rating of 3 needs flags 1 to 3 true and 4 to 5 false.
            ratingsBar.Children.Add(new Image { Source = "raterunnericon" });
            ratingsBar.Children.Add(StarImage("Star1Isvisible"));
            ratingsBar.Children.Add(StarImage("Star2Isvisible"));
            ratingsBar.Children.Add(StarImage("Star3Isvisible"));
            ratingsBar.Children.Add(StarImage("Star4Isvisible"));
            ratingsBar.Children.Add(StarImage("Star5Isvisible"));
            postGrid.Children.Add(ratingsBar);

            cell.View = postGrid;
            return cell;
        }

        /// <summary>
        /// Builds a grid row whose height follows a property of the bound post instead of a fixed
        /// size.
        /// </summary>
        private static RowDefinition BoundRow(string heightPath)
        {
            var row = new RowDefinition();
            row.SetBinding(RowDefinition.HeightProperty, heightPath);
            return row;
        }

        private static Image StarImage(string visiblePath)
        {
            var star = new Image { Source = "yellowstar.png" };
            star.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            return star;
        }

        /// <summary>
        /// Page resources win over application resources; a key found in neither makes the
        /// application indexer throw, and a value of the wrong type makes the caller's cast throw.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
