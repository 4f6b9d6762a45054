using VellaVex;
using Zallanix.ApplicationModel;
using Zallanix.Dependecies;
using Zallanix.Models;
using Zallanix.ViewModels;
using Zallanix.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VellaVex.Responses;
using Zallanix.ApplicationModel.Caching;
using Zallanix.Extensions;
using Zallanix.Views.CustomEvents;
using SearchEventType = Zallanix.Views.CustomEvents.SearchEventType;
using System.Net;
using static System.Net.WebRequestMethods;

namespace Zallanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PostsPage : ContentPage
    {
        int PageId;

        public PostsPage()
        {
            InitializeComponent();
        }
    }
}
