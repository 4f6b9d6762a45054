/*
 * Each time the page appears, it builds a new view model, loads users who are not friends of the
 * current user, and binds to it; the search bar then filters that loaded list by handle, ignoring
 * case.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Zallanix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddFriendsPage : ContentPage
    {
        private AddFriendsViewModel addFriendsViewModel;

        public AddFriendsPage()
        {
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            addFriendsViewModel = new AddFriendsViewModel();
            // The list is loaded before it is bound, so the binding sees the full list.
            addFriendsViewModel.InviteFriendsViewModels = await addFriendsViewModel.GetNonFriendUsers(App.UserIdentifier);
            BindingContext = addFriendsViewModel;


        }

        private void OnSearchTextChanged(object sender, EventArgs e)
        {
            var searchBar = (SearchBar)sender;
            if (searchBar.Text != null)
            {
                // Filtering always starts from the full loaded list, so deleting characters widens
                // the results again.
                var newList = addFriendsViewModel.InviteFriendsViewModels.Where(x => x.Handle.ToLower().Contains(searchBar.Text.ToLower())).ToList();
                InviteFriendsListView.ItemsSource = new ObservableCollection<AddFriendsViewModel>(newList);
            }
        }
    }
}
