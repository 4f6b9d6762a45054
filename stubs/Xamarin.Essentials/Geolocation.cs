// Stands in for Xamarin.Essentials' Geolocation and Geocoding: the GPS fix comes from
// ZALLANIX_LOCATION (`lat,lon`, unset means no fix), and addresses are looked up in places.json,
// a handful of US cities shipped beside this library.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        internal Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync()
        {
            string fix = Environment.GetEnvironmentVariable("ZALLANIX_LOCATION");
            if (string.IsNullOrWhiteSpace(fix))
                return Task.FromResult<Location>(null);

            string[] parts = fix.Split(',');
            return Task.FromResult(new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
        }
    }

    public static class Geocoding
    {
        class Place
        {
            public string City { get; set; }
            public string State { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
        }

        public static async Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(Geocoding).Assembly.Location), "places.json");
            using (var stream = File.OpenRead(file))
            {
                var places = await JsonSerializer.DeserializeAsync<List<Place>>(stream);
                // Keeps every place whose City occurs anywhere in the address, ignoring case and
                // State, so an address naming no listed city gives an empty list. Essentials asks
                // the platform geocoder instead.
                return places
                    .Where(place => address.IndexOf(place.City, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Select(place => new Location(place.Latitude, place.Longitude))
                    .ToList();
            }
        }
    }
}
