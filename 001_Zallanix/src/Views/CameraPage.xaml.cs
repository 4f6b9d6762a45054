/*
 * Builds the page from its XAML, binds it to a new CameraViewModel, and keeps the yes and no shirt
 * checkboxes mutually exclusive by clearing one whenever the other is checked.
 */
using System;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Zallanix.ViewModels;

namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CameraPage : ContentPage
    {
        public CameraPage()
        {
            InitializeComponent();

            BindingContext = new CameraViewModel();
        }

        void ZallaNixShirtYesChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                // Clearing the other box fires its own handler with a false value, which that
                // handler ignores, so the two never toggle each other back and forth.
                ZallaNixShirtNo.IsChecked = false;
            }
        }

        void ZallaNixShirtNoChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                ZallaNixShirtYes.IsChecked = false;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            System.Console.WriteLine("OnAppearing");
        }
    }
}
