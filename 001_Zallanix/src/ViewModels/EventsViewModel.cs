/*
 * Backs the events page and also serves as the row type of its own event list, so one class holds
 * both the page state and each event's fields. The constructor wires the commands and, for every
 * instance including each row, looks up the ad whose Location is "eventad" in
 * App.AdvertisementModels. GetEvents replaces EventsViewModels with a fresh collection filled from
 * the GetEvents API, one new EventsViewModel per event. Command handlers get the tapped row as
 * their parameter and open the map, the browser or a Shell route from its fields.
 */
using Zallanix.Helpers;
using VellaVex;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Zallanix.ViewModels
{
    public class EventsViewModel : BaseViewModel
    {
        /// <summary>
        /// A plain auto-property, so assigning a new collection in GetEvents raises no
        /// PropertyChanged; a bound view sees the new list only if it reads the property after that
        /// call.
        /// </summary>
        public ObservableCollection<EventsViewModel> EventsViewModels { get; set; }

        int id;
        /// <summary>
        /// Every setter here follows one pattern: an equal value returns early, so PropertyChanged
        /// fires only on a real change; setting Id from 0 to 0 raises nothing, while 0 to 5 raises
        /// "Id".
        /// </summary>
        public int Id
        {
            get { return id; }
            set
            {
                if (id == value)
                    return;

                id = value;
                OnPropertyChanged("Id");
            }
        }

        string eventName;
        public string EventName
        {
            get { return eventName; }
            set
            {
                if (eventName == value)
                    return;

                eventName = value;
                OnPropertyChanged("EventName");
            }
        }

        /// <summary>
        /// Nullable comparison: null to null counts as equal and raises nothing, while null to a
        /// date or a date to null raises the event.
        /// </summary>
        DateTime? eventDate;
        public DateTime? EventDate
        {
            get { return eventDate; }
            set
            {
                if (eventDate == value)
                    return;

                eventDate = value;
                OnPropertyChanged("EventDate");
            }
        }

        string eventDescription;
        public string EventDescription
        {
            get { return eventDescription; }
            set
            {
                if (eventDescription == value)
                    return;

                eventDescription = value;
                OnPropertyChanged("EventDescription");
            }
        }

        string eventLocation;
        public string EventLocation
        {
            get { return eventLocation; }
            set
            {
                if (eventLocation == value)
                    return;

                eventLocation = value;
                OnPropertyChanged("EventLocation");
            }
        }

        string eventCity;
        public string EventCity
        {
            get { return eventCity; }
            set
            {
                if (eventCity == value)
                    return;

                eventCity = value;
                OnPropertyChanged("EventCity");
            }
        }

        string eventState;
        public string EventState
        {
            get { return eventState; }
            set
            {
                if (eventState == value)
                    return;

                eventState = value;
                OnPropertyChanged("EventState");
            }
        }

        /// <summary>
        /// Opened by RegisterCommand; GetEvents sets HasUrl from the same value, so the view can
        /// hide the register action when it is blank.
        /// </summary>
        string registerUrl;
        public string RegisterUrl
        {
            get { return registerUrl; }
            set
            {
                if (registerUrl == value)
                    return;

                registerUrl = value;
                OnPropertyChanged("RegisterUrl");
            }
        }

        /// <summary>
        /// Button caption; GetEvents substitutes "Details" when the API sends a blank one.
        /// </summary>
        string submitText;
        public string SubmitText
        {
            get { return submitText; }
            set
            {
                if (submitText == value)
                    return;

                submitText = value;
                OnPropertyChanged("SubmitText");
            }
        }

        DateTime? createDate;
        public DateTime? CreateDate
        {
            get { return createDate; }
            set
            {
                if (createDate == value)
                    return;

                createDate = value;
                OnPropertyChanged("CreateDate");
            }
        }

        string createUser;
        public string CreateUser
        {
            get { return createUser; }
            set
            {
                if (createUser == value)
                    return;

                createUser = value;
                OnPropertyChanged("CreateUser");
            }
        }

        DateTime? lastUpdateDate;
        public DateTime? LastUpdateDate
        {
            get { return lastUpdateDate; }
            set
            {
                if (lastUpdateDate == value)
                    return;

                lastUpdateDate = value;
                OnPropertyChanged("LastUpdateDate");
            }
        }

        string lastUpdateUser;
        public string LastUpdateUser
        {
            get { return lastUpdateUser; }
            set
            {
                if (lastUpdateUser == value)
                    return;

                lastUpdateUser = value;
                OnPropertyChanged("LastUpdateUser");
            }
        }

        bool hasUrl;
        public bool HasUrl
        {
            get { return hasUrl; }
            set
            {
                if (hasUrl == value)
                    return;

                hasUrl = value;
                OnPropertyChanged("HasUrl");
            }
        }

        /// <summary>
        /// ImageSource values compare by reference, so a new source built from the same bytes still
        /// counts as a change.
        /// </summary>
        ImageSource eventImage;
        public ImageSource EventImage
        {
            get { return eventImage; }
            set
            {
                if (eventImage == value)
                    return;

                eventImage = value;
                OnPropertyChanged("EventImage");
            }
        }

        ImageSource adImage;
        public ImageSource AdImage
        {
            get => adImage;
            set
            {
                if (adImage == value)
                    return;

                adImage = value;
                OnPropertyChanged("AdImage");
            }
        }

        /// <summary>
        /// AdClickedCommand reads this from the row passed to it, not from the instance that owns
        /// the command; each row's constructor fills it from the first matching ad at the time the
        /// row was built.
        /// </summary>
        string adUrl;
        public string AdUrl
        {
            get => adUrl;
            set
            {
                if (adUrl == value)
                    return;

                adUrl = value;
                OnPropertyChanged("AdUrl");
            }
        }

        public Command ProfileCommand { get; }
        public Command OpenMapCommand { get; }
        public Command RegisterCommand { get; }
        public Command AddPhotoCommand { get; }
        public Command ZallaNixEventsCommand { get; }
        public Command OtherEventsCommand { get; }
        public Command AdClickedCommand { get; }

        public EventsViewModel()
        {
            ProfileCommand = new Command(async () => await Shell.Current.GoToAsync("ProfilePage"));

            AddPhotoCommand = new Command(async () => await Shell.Current.GoToAsync("CameraPage"));

            // A typed Command<EventsViewModel> stored as a Command; the bound parameter is the
            // tapped row, whose address fields the handler reads.
            OpenMapCommand = new Command<EventsViewModel>(async (obj) => await OnOpenMapClicked(obj));

            RegisterCommand = new Command<EventsViewModel>(async (obj) => await OnRegisterClicked(obj));

            // Uses the Command overload that passes a parameter, which OnZallaNixEventsClicked
            // accepts but does not read.
            ZallaNixEventsCommand = new Command(async (obj) => await OnZallaNixEventsClicked(obj));

            OtherEventsCommand = new Command(async (obj) => await OnOtherEventsClicked(obj));

            // OnAdClicked is async void to fit the Action<object> that Command takes, so it awaits
            // the browser itself and no Task returns to the command.
            AdClickedCommand = new Command(OnAdClicked);

            // The match ignores case, so a Location of "EventAd" is found; with no match AdImage
            // and AdUrl stay null.
            var ad = App.AdvertisementModels.Where(x => x.Location.ToLower() == "eventad").FirstOrDefault();
            if (ad != null)
            {
                // The factory builds a new MemoryStream over ad.Image on each call, so the image
                // can be loaded more than once from the same bytes.
                AdImage = ImageSource.FromStream(() => new MemoryStream(ad.Image));
                AdUrl = ad.Url;
            }
        }

        private async Task OnOpenMapClicked(object obj)
        {
            // A null parameter gives a blank view model, so the placemark then carries only the
            // fixed country name.
            EventsViewModel eventsViewModel = obj == null ? new EventsViewModel() : (EventsViewModel)obj;
            var placemark = new Placemark
            {
                CountryName = "United States",
                AdminArea = eventsViewModel.EventState,
                Thoroughfare = eventsViewModel.EventLocation,
                Locality = eventsViewModel.EventCity
            };
            var options = new MapLaunchOptions { Name = eventsViewModel.EventName };
            // Any failure opening the map app is swallowed with no alert, unlike the browser
            // handlers below.
            try
            {
                await Map.OpenAsync(placemark, options);
            }
            catch (Exception)
            {
                // Placemark cannot be opened
            }

        }

        private async Task OnRegisterClicked(object obj)
        {
            // A null parameter casts to null and the method does nothing.
            var item = (EventsViewModel)obj;
            if (item != null)
            {
                // Reads the backing field directly, the same value RegisterUrl returns; a blank
                // URL does nothing and shows no alert.
                if (!string.IsNullOrWhiteSpace(item.registerUrl))
                {
                    try
                    {
                        await Browser.OpenAsync(item.registerUrl, BrowserLaunchMode.SystemPreferred);
                    }
                    catch (Exception)
                    {
                        // Any failure to launch is reported in one generic alert on the current
                        // main page.
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Browser", "An error occurred opening browser.", "ok");
                    }

                }

            }
        }

        private async Task OnZallaNixEventsClicked(object obj)
        {
            try
            {
                // Both event-list links come from App.SettingModel rather than from any row.
                await Browser.OpenAsync(App.SettingModel.ZallaNixRunningEventsUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Browser", "An error occurred opening browser.", "ok");
            }
        }


        private async Task OnOtherEventsClicked(object obj)
        {
            try
            {
                await Browser.OpenAsync(App.SettingModel.ExternalRunningEventsUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Browser", "An error occurred opening browser.", "ok");
            }
        }


        private async void OnAdClicked(object obj)
        {
            // Acts only when a row is passed; the URL opened is that row's AdUrl, and any launch
            // failure ends in the alert below.
            if (obj != null)
            {
                var item = (EventsViewModel)obj;
                try
                {
                    await Browser.OpenAsync(item.AdUrl, BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Browser", "An error occurred opening browser.", "ok");
                }
            }
        }

        /// <summary>
        /// Runs synchronously, waiting on each HTTP task through .Result, so it returns only once
        /// the list is filled, the request fails or the device is offline. The collection is
        /// replaced before the connectivity check, so no exit keeps the previous list.
        /// </summary>
        public void GetEvents()
        {
            EventsViewModels = new ObservableCollection<EventsViewModel>();
            var net = Connectivity.NetworkAccess;
            // Internet or Local access both count as online; App.SimulateDisconnected forces the
            // offline path, which leaves the empty list.
            if ((net == NetworkAccess.Internet || net == NetworkAccess.Local) && !App.SimulateDisconnected)
            {
                // A client carrying the admin credentials is created for this call and disposed
                // when the block ends.
                using (var client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                {
                    // A failed request status or an empty body leaves the list empty, as offline does.
                    var response = client.GetAsync($"{App.BaseApiUrl}GetEvents").Result;
                    if (!response.IsSuccessStatusCode)
                        return;
                    var returnString = response.Content.ReadAsStringAsync().Result;
                    // The ?? turns a null result into an empty list, so the loop is skipped rather
                    // than failing.
                    var events = Newtonsoft.Json.JsonConvert.DeserializeObject<List<EventModel>>(returnString) ?? new List<EventModel>();
                   
                    // Each event becomes a new row, which runs the constructor and so gets its own
                    // commands and ad lookup. HasUrl is true only for a non-blank RegisterUrl, and
                    // SubmitText falls back to "Details", so "  " becomes "Details" while
                    // "Register" stays. The Base64 image is decoded inside the stream factory, so
                    // decoding happens when the image loads, not here.
                    foreach (var ev in events)
                        EventsViewModels.Add(new EventsViewModel
                        {
                            Id = ev.Id,
                            EventName = ev.EventName,
                            EventDescription = ev.EventDescription,
                            EventDate = ev.EventDate,
                            EventLocation = ev.EventLocation,
                            EventCity = ev.EventCity,
                            EventState = ev.EventState,
                            RegisterUrl = ev.RegisterUrl,
                            HasUrl = !string.IsNullOrWhiteSpace(ev.RegisterUrl),
                            SubmitText = string.IsNullOrWhiteSpace(ev.SubmitText) ? "Details" : ev.SubmitText,
                            CreateDate = ev.CreateDate,
                            CreateUser = ev.CreateUser,
                            LastUpdateDate = ev.LastUpdateDate,
                            LastUpdateUser = ev.LastUpdateUser,
                            EventImage = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(ev.Image)))
                        });
                }
            }
        }


    }
}
