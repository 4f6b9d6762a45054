// Stands in for the camera of Xamarin.Forms.GoogleMaps: where the map looks (target and zoom
// level) and the moves the code asks of it.
namespace Xamarin.Forms.GoogleMaps
{
    public class CameraPosition
    {
        internal CameraPosition(Position target, double zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public Position Target { get; }
        public double Zoom { get; }
    }

    public class CameraUpdate
    {
        internal CameraUpdate(Position position, double zoom)
        {
            Position = position;
            Zoom = zoom;
        }

        internal Position Position { get; }
        internal double Zoom { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewPositionZoom(Position position, double zoom) => new CameraUpdate(position, zoom);
    }
}
