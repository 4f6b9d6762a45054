/*
 * Sets shared App coordinates and starting map distance, preferring the user's profile position
 * over fixed defaults when allowed, and picks random points within a radius of a position.
 */
using System;

namespace Zallanix.Helpers {
    public class LocationHelper {
        public static void SetCurrentLatLong() {
            App.CurrentLatitude = 37.696180m;
            App.CurrentLongitude = -97.339371m;
            App.CurrentLocationDistance = App.SettingModel.DefaultMapStartDistance.GetValueOrDefault();

            // Loads the user only when none is held or its Id is 0, and keeps the result only when
            // the call reports success.
            if (App.UserModel == null || App.UserModel.Id == 0) {
                var userModel = Models.DataAccessModel.GetUserModel(App.UserIdentifier);
                if (userModel.StatusCode == VellaVex.StaticValues.Success) {
                    App.UserModel = userModel;
                }
            }

            if (App.UserModel.AllowUseOfProfileAddress) {
                // Both profile coordinates must be non-zero, or the defaults stay.
                if (App.UserModel.Latitude.GetValueOrDefault() != decimal.Zero) {
                    if (App.UserModel.Longitude.GetValueOrDefault() != decimal.Zero) {
                        App.CurrentLatitude = App.UserModel.Latitude.GetValueOrDefault();
                        App.CurrentLongitude = App.UserModel.Longitude.GetValueOrDefault();
                        App.CurrentLocationDistance = App.SettingModel.ProfileAddressMapStartDistance.GetValueOrDefault();
                    }
                }
            }
        }

        public static Tuple<double, double> GetScatteredLocation(double x0, double y0, int radius) {
            var random = new Random();

            double radiusInDegrees = radius / 111000f;

            var u = random.NextDouble();
            var v = random.NextDouble();
            // The square root of u spreads points evenly over the disc's area; radius 111000 gives
            // 1 degree, and u = 0.25 gives w = 0.5.
            var w = radiusInDegrees * Math.Sqrt(u);
            var t = 2 * Math.PI * v;
            var x = w * Math.Cos(t);
            var y = w * Math.Sin(t);

            // Dividing by the cosine of y0 in degrees widens the x offset; at y0 = 60 it doubles.
            var newX = x / Math.Cos(Math.PI / 180 * y0) + x0;

            // The result holds the y value first, then x.
            Tuple<double, double> currentLocation = new Tuple<double, double>(y + y0, newX);

            return currentLocation;
        }
    }
}
