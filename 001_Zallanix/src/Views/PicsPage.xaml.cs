/*
 * Shows one photo chosen by the "photoId" navigation query: the setter unescapes the value, and
 * each time the page appears a new PicsViewModel loads that photo for App.UserIdentifier and
 * becomes the binding context.
 */
using System;
using Zallanix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(PhotoId), "photoId")]
    public partial class PicsPage : ContentPage
    {
        private string photoId;

        public string PhotoId
        {
            get { return photoId; }
            set
            {
                // A null query value is stored as an empty string.
                photoId = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged();
            }
        }
        public PicsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try {
                var model = new PicsViewModel();
                int picId = 0;
                // An empty or non-numeric id such as "abc" fails to parse and leaves picId at 0.
                int.TryParse(this.PhotoId, out picId);
                model.GetPhoto(picId, App.UserIdentifier);
                BindingContext = model;
            }catch(Exception e) { Console.WriteLine(e.Message); }
        }
    }
}
