// Stands in for Plugin.FacebookClient's sign-in and sharing: sign-in always completes with a new
// token, and a share writes one line with what would be posted.
using System;
using System.Threading.Tasks;

namespace Plugin.FacebookClient
{
    public enum FacebookActionStatus
    {
        Completed,
        Unauthorized,
        Error,
        Canceled
    }

    public class FacebookResponse<T>
    {
        internal FacebookResponse(FacebookActionStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public FacebookActionStatus Status { get; }

        public string Message { get; }
    }

    public static class CrossFacebookClient
    {
        public static FacebookClient Current { get; } = new FacebookClient();
    }

    public class FacebookClient
    {
        public bool IsLoggedIn => ActiveToken != null;

        public string ActiveToken { get; private set; }

        public Task<FacebookResponse<bool>> LoginAsync(string[] permissions)
        {
            ActiveToken = Guid.NewGuid().ToString("N");
            // The permissions are only printed and nothing depends on them, whereas the real
            // plugin asks the user to grant them and can report Canceled or Unauthorized.
            Console.WriteLine($"[phone] Facebook signs in, allowing {string.Join(", ", permissions)}");
            return Task.FromResult(new FacebookResponse<bool>(FacebookActionStatus.Completed, "Signed in"));
        }

        public Task<FacebookResponse<bool>> ShareAsync(FacebookShareContent content)
        {
            string shared = content.Describe();
            if (shared == null)
                return Task.FromResult(new FacebookResponse<bool>(FacebookActionStatus.Error, "There is no photo to share."));

            Console.WriteLine($"[phone] Facebook shares {shared}");
            return Task.FromResult(new FacebookResponse<bool>(FacebookActionStatus.Completed, "Shared"));
        }
    }
}
