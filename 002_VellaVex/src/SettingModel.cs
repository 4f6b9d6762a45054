/*
 * Gathers application settings in one object: contact, support and sender emails, a mail API key,
 * a logging switch, several external URLs, and optional paging, map and zoom limits.
 */
namespace VellaVex
{
    public class SettingModel : BaseModel
    {
        public int Id { get; set; }
        public string ContactEmail{ get; set; }
        public string SupportEmail { get; set; }
        public string FromEmail { get; set; }
        public string SendGridAPIKey { get; set; }
        public bool IsLogging { get; set; }
        public string ExternalRunningEventsUrl { get; set; }
        public string ZallaNixRunningEventsUrl { get; set; }
        public string ShoppingAccessoriesUrl { get; set; }
        public string ShoppingGearUrl { get; set; }
        public string ShoppingShoesUrl { get; set; }
        public string PrivacyPolicyUrl { get; set; }
        public string TermsOfServiceUrl { get; set; }
        /// <summary>
        /// Every limit from here down is a nullable int, so each one is null rather than zero when
        /// no value is set.
        /// </summary>
        public int? MapLocationsLimit { get; set; }
        public int? PageSize { get; set; }
        public int? MapPageSize { get; set; }
        public int? ZoomLimit { get; set; }
        public int? MapScatterDistance { get; set; }
        public int? DefaultMapStartDistance { get; set; }
        public int? ProfileAddressMapStartDistance { get; set; }
    }
}
