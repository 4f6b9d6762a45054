/*
 * Declares an empty view model on BaseViewModel; its constructor sets nothing, so it adds no state
 * or commands.
 */
using Zallanix.Models;
using Xamarin.Forms;
using System.Net.Http;
using MapPin = Zallanix.Models.MapLocation;
using Zallanix.Helpers;
using Zallanix.Views;
using System.Runtime.CompilerServices;
using VellaVex;
using Xamarin.Essentials;

namespace Zallanix.ViewModels
{
    public class LoadingViewModel : BaseViewModel
	{
        public LoadingViewModel()
		{


        }
    }
}
