// Stands in for the Google map control of Xamarin.Forms.GoogleMaps and its platform renderer.
// No map is drawn: the map keeps its pins and its camera, and the phone stand-in clicks a pin
// (ClickPin) or pinches the zoom (PinchZoom) as a user would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType
    {
        Street
    }

    public class Map : View
    {
        const double EarthCircumferenceMeters = 40075016.686;
        const double MinZoom = 2;
        const double MaxZoom = 21;

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Map), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Map), null, propertyChanged: (b, o, n) => ((Map)b).ResetItemPins());

        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        // The pins made from ItemsSource, apart from those the code adds to Pins itself.
        readonly List<Pin> itemPins = new List<Pin>();

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new Position(0, 0), MinZoom);

        public event EventHandler<PinClickedEventArgs> PinClicked;

        public event EventHandler<CameraIdledEventArgs> CameraChanged;

        /// <summary>
        /// Centres the camera on the span and zooms so that the radius fits half a 256-point tile
        /// width (web mercator: the world is 256 * 2^zoom points wide at the equator).
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            var latitudeRadians = mapSpan.Center.Latitude * Math.PI / 180;
            var zoom = Math.Log(EarthCircumferenceMeters * Math.Cos(latitudeRadians) / (2 * mapSpan.Radius.Meters), 2);
            MoveCamera(mapSpan.Center, zoom);
        }

        public Task AnimateCamera(CameraUpdate cameraUpdate)
        {
            MoveCamera(cameraUpdate.Position, cameraUpdate.Zoom);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The phone stand-in's tap on a pin.
        /// </summary>
        public void ClickPin(Pin pin)
        {
            PinClicked?.Invoke(this, new PinClickedEventArgs(pin));
        }

        /// <summary>
        /// The phone stand-in's pinch: the centre stays and the camera goes to the zoom level.
        /// </summary>
        public void PinchZoom(double zoom)
        {
            MoveCamera(CameraPosition.Target, zoom);
        }

        void MoveCamera(Position target, double zoom)
        {
            CameraPosition = new CameraPosition(target, Math.Clamp(zoom, MinZoom, MaxZoom));
            CameraChanged?.Invoke(this, new CameraIdledEventArgs(CameraPosition));
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var map = (Map)bindable;
            if (oldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= map.OnItemsChanged;
            }
            if (newValue is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += map.OnItemsChanged;
            }
            map.ResetItemPins();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                ResetItemPins();
                return;
            }

            foreach (var item in e.OldItems ?? Array.Empty<object>())
            {
                var pin = itemPins.Find(p => Equals(p.BindingContext, item));
                itemPins.Remove(pin);
                Pins.Remove(pin);
            }
            foreach (var item in e.NewItems ?? Array.Empty<object>())
            {
                AddItemPin(item);
            }
        }

        void ResetItemPins()
        {
            foreach (var pin in itemPins)
            {
                Pins.Remove(pin);
            }
            itemPins.Clear();

            if (ItemsSource != null)
            {
                foreach (var item in ItemsSource)
                {
                    AddItemPin(item);
                }
            }
        }

        void AddItemPin(object item)
        {
            if (ItemTemplate == null)
            {
                return;
            }

            var pin = (Pin)ItemTemplate.CreateContent();
            pin.BindingContext = item;
            itemPins.Add(pin);
            Pins.Add(pin);
        }
    }

    public class PinClickedEventArgs : EventArgs
    {
        internal PinClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }

    public class CameraIdledEventArgs : EventArgs
    {
        internal CameraIdledEventArgs(CameraPosition cameraPosition)
        {
            CameraPosition = cameraPosition;
        }

        public CameraPosition CameraPosition { get; }
    }
}
