using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using PhoneHost;
using VellaVex;
using Xunit;
using ZallanixApi;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zallanix.Tests
{
    /// <summary>
    /// One test's world: the server replacement on a free port with a fresh store, the app pointed
    /// at it, and a new device folder with no photo, fix or contact set.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public const string Password = "Secret123";
        public static readonly string RunPhoto = Path.Combine(AppContext.BaseDirectory, "Data", "run.jpg");

        readonly WebApplication server;
        readonly string deviceDir = Path.Combine(Path.GetTempPath(), "zallanix-test-" + Guid.NewGuid().ToString("N"));
        public Store Store { get; }

        public AppSession()
        {
            server = ApiServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
            server.StartAsync().Wait();
            Store = server.Services.GetRequiredService<Store>();
            Environment.SetEnvironmentVariable("ZALLANIX_API_URL", server.Urls.First() + "/api/");
            Environment.SetEnvironmentVariable("ZALLANIX_DEVICE_DIR", deviceDir);
            foreach (var name in new[] { "ZALLANIX_NETWORK", "ZALLANIX_LOCATION", "ZALLANIX_PHOTO", "ZALLANIX_CONTACT" })
                Environment.SetEnvironmentVariable(name, null);
        }

        /// <summary>Calls the server as the app does, with the admin pair that App.xaml.cs sends.</summary>
        public T Call<T>(string route, object body = null)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes("ServiceApiAdmin:<ADMIN_PASSWORD>")));
                var url = server.Urls.First() + "/api/" + route;
                var reply = body == null ? client.GetAsync(url).Result
                    : client.PostAsync(url, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result;
                return JsonConvert.DeserializeObject<T>(reply.Content.ReadAsStringAsync().Result);
            }
        }

        public int Register(string email, string handle)
        {
            return Call<RegisterModel>("RegisterUser", new RegisterModel { UserId = email, UserName = handle + " Runner", Handle = handle, Password = Password }).Id;
        }

        /// <summary>A run photo posted through the server, as the camera page posts it.</summary>
        public PhotoModel AddPhoto(int userId, string description = "Morning run", short rating = 3, decimal latitude = 37.7m, decimal longitude = -97.3m, string rewardCode = null, bool shirt = false)
        {
            return Call<PhotoModel>("AddUserPhoto", new PhotoModel { UserId = userId, FileName = "run.jpg", Description = description, Rating = rating, Photo = File.ReadAllBytes(RunPhoto), Latitude = latitude, Longitude = longitude, Active = true, RewardCode = rewardCode, HasZallaNixShirt = shirt });
        }

        /// <summary>Starts the app on this device and logs in through its login page.</summary>
        public void StartAndLogIn(string email, string password = Password)
        {
            Phone.Start();
            Type("Email", email);
            Type("Password", password);
            Tap("Login");
        }

        public static string Tap(string text, string kind = null) => Phone.Execute($"tap {Phone.Find(text, kind)}");

        public static string Type(string text, string value) => Phone.Execute($"type {Phone.Find(text)} {value}");

        public static string Do(string command) => Phone.Execute(command);

        /// <summary>An address on this machine where no server listens.</summary>
        public const string UnreachableApiUrl = "http://127.0.0.1:1/api/";

        /// <summary>
        /// Runs the step with the app's calls failing: unreachable, or answered with an error status
        /// and an empty body (a path the server doesn't serve); returns what the step printed.
        /// </summary>
        public static string WhileServerFails(Func<string> step, bool unreachable = false)
        {
            var url = App.BaseApiUrl;
            App.BaseApiUrl = unreachable ? UnreachableApiUrl : url.Replace("/api/", "/missing/");
            try
            {
                return step();
            }
            finally
            {
                App.BaseApiUrl = url;
            }
        }

        public void Dispose()
        {
            server.StopAsync().Wait();
            ((IDisposable)server).Dispose();
            if (Directory.Exists(deviceDir))
                Directory.Delete(deviceDir, true);
        }
    }
}
