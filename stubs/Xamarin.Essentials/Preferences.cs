// Stands in for Xamarin.Essentials' Preferences: the phone's saved settings, kept as a JSON file
// (preferences.json) in the device folder so they survive a restart of the app.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only int and string overloads, whereas Essentials also handles bool, long, double, float and
    /// DateTime and has Remove, Clear and ContainsKey.
    /// </summary>
    public static class Preferences
    {
        static string FilePath => Path.Combine(FileSystem.DeviceDirectory, "preferences.json");

        public static int Get(string key, int defaultValue)
        {
            return Read().TryGetValue(key, out var value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)
                ? number
                : defaultValue;
        }

        public static string Get(string key, string defaultValue)
        {
            return Read().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, int value)
        {
            Set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void Set(string key, string value)
        {
            var values = Read();
            values[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        static Dictionary<string, string> Read()
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }
    }
}
