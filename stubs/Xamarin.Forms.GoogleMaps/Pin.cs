// Stands in for the pin of Xamarin.Forms.GoogleMaps: a marker the map shows at a position with a
// label and an icon.
namespace Xamarin.Forms.GoogleMaps
{
    /// <summary>
    /// Carries only position, label, address, icon and tag, whereas the library's Pin also has
    /// Type, Rotation, IsDraggable, IsVisible and further bindable properties.
    /// </summary>
    public class Pin : BindableObject
    {
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));

        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), null);

        public static readonly BindableProperty AddressProperty =
            BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), null);

        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(BitmapDescriptor), typeof(Pin), null);

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public BitmapDescriptor Icon
        {
            get => (BitmapDescriptor)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public object Tag { get; set; }
    }
}
