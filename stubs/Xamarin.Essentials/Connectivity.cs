// Stands in for Xamarin.Essentials' Connectivity: the phone's network state, set by
// ZALLANIX_NETWORK (`none` means no network; anything else, or unset, means Internet).
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess =>
            string.Equals(Environment.GetEnvironmentVariable("ZALLANIX_NETWORK"), "none", StringComparison.OrdinalIgnoreCase)
                ? NetworkAccess.None
                : NetworkAccess.Internet;
    }
}
