// Stands in for the app's REST server's database: the data the server is configured with (from seed.json)
// and what the app's calls store, kept in memory.
using System.Text.Json;
using VellaVex;

namespace ZallanixApi
{
    public class Store
    {
        /// <summary>
        /// Posts one user may make a day; AddUserPhoto answers DailyLimitExceeded past it.
        /// </summary>
        public const int DailyPostLimit = 10;

        public SettingModel Setting { get; set; } = new SettingModel();
        public List<RewardTypeModel> RewardTypes { get; set; } = new List<RewardTypeModel>();
        public List<RedemptionTypeModel> RedemptionTypes { get; set; } = new List<RedemptionTypeModel>();
        public List<AdvertisementModel> Advertisements { get; set; } = new List<AdvertisementModel>();
        public List<EventModel> Events { get; set; } = new List<EventModel>();

        /// <summary>
        /// UserModel has no password field, so passwords are kept by user Id; the profile photo is
        /// kept in UserModel.Photo.
        /// </summary>
        public List<UserModel> Users { get; set; } = new List<UserModel>();
        public Dictionary<int, string> Passwords { get; set; } = new Dictionary<int, string>();
        public List<PhotoModel> Photos { get; } = new List<PhotoModel>();
        public List<RewardModel> Rewards { get; } = new List<RewardModel>();
        public List<RedemptionModel> Redemptions { get; } = new List<RedemptionModel>();
        public List<AcknowledgePhotoModel> Acknowledgements { get; } = new List<AcknowledgePhotoModel>();
        public List<UserInviteModel> UserInvites { get; } = new List<UserInviteModel>();
        public List<UserFriendModel> UserFriends { get; } = new List<UserFriendModel>();
        public List<InviteModel> Invites { get; } = new List<InviteModel>();
        public List<LogMessageModel> LogMessages { get; } = new List<LogMessageModel>();
        /// <summary>
        /// Each e-mail the real server would send, as the text also written to the console.
        /// </summary>
        public List<string> Emails { get; } = new List<string>();

        public static Store Load(string path)
        {
            return JsonSerializer.Deserialize<Store>(File.ReadAllText(path));
        }

        public static int NextId(IEnumerable<int> ids)
        {
            return ids.DefaultIfEmpty().Max() + 1;
        }

        public UserModel User(int id)
        {
            return Users.FirstOrDefault(u => u.Id == id);
        }

        public UserModel UserByEmail(string email)
        {
            return Users.FirstOrDefault(u => string.Equals(u.UserId, email, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsFriend(int userId, int otherId)
        {
            return UserFriends.Any(f => (f.UserId == userId && f.UserFriendId == otherId) || (f.UserId == otherId && f.UserFriendId == userId));
        }

        public bool IsInvited(int inviterId, int userId)
        {
            return UserInvites.Any(i => i.InviterUserId == inviterId && i.UserId == userId);
        }

        /// <summary>
        /// Rewards not void less redemptions not voided.
        /// </summary>
        public int TotalPoints(int userId)
        {
            return Rewards.Where(r => r.UserId == userId && !r.Void).Sum(r => r.Points)
                - Redemptions.Where(r => r.UserId == userId && !r.Voided).Sum(r => r.PointsRedeemed);
        }

        /// <summary>
        /// A photo others may see: active, not a profile photo, and not a delayed post younger
        /// than two hours unless the asker owns it.
        /// </summary>
        public bool IsVisible(PhotoModel photo, int askerId)
        {
            return photo.Active && !photo.IsProfilePhoto
                && (photo.UserId == askerId || !photo.DelayPost || photo.CreateDate < DateTime.Now.AddHours(-2));
        }

        /// <summary>
        /// Photos with Id below startId (all when 0), newest first.
        /// </summary>
        public static IEnumerable<PhotoModel> PageDown(IEnumerable<PhotoModel> photos, int startId)
        {
            return photos.Where(p => startId == 0 || p.Id < startId).OrderByDescending(p => p.Id);
        }

        /// <summary>
        /// A copy of the photo with its owner's names and the asker's fields filled.
        /// </summary>
        public PhotoModel View(PhotoModel photo, int askerId)
        {
            var view = Copy(photo);
            var owner = User(photo.UserId);
            view.UserName = owner?.UserName;
            view.Handle = owner?.Handle;
            view.IsFriend = IsFriend(askerId, photo.UserId);
            view.IsInvited = IsInvited(askerId, photo.UserId);
            view.IsAcknowledged = Acknowledgements.Any(a => a.UserPhotoId == photo.Id && a.UserId == askerId);
            view.AcknowledgeCount = Acknowledgements.Count(a => a.UserPhotoId == photo.Id);
            return Ok(view);
        }

        /// <summary>
        /// An active photo for the asker, or NotFound.
        /// </summary>
        public PhotoModel Photo(int id, int askerId)
        {
            var photo = Photos.FirstOrDefault(p => p.Id == id && p.Active);
            return photo == null ? Fail<PhotoModel>(StaticValues.NotFound, "Photo not found.") : View(photo, askerId);
        }

        /// <summary>
        /// Photos the map may show: visible to anyone and with coordinates.
        /// </summary>
        public IEnumerable<PhotoModel> MapPhotos()
        {
            return Photos.Where(p => IsVisible(p, 0) && p.Latitude != null && p.Longitude != null);
        }

        /// <summary>
        /// A copy of the stored user with its current TotalPoints.
        /// </summary>
        public UserModel UserView(UserModel user)
        {
            var view = Copy(user);
            view.TotalPoints = TotalPoints(user.Id);
            return Ok(view);
        }

        public void Email(string to, string subject, string text)
        {
            var email = $"E-mail to: {to}{Environment.NewLine}Subject: {subject}{Environment.NewLine}{text}";
            Emails.Add(email);
            Console.WriteLine(email);
        }

        public static T Copy<T>(T model)
        {
            return JsonSerializer.Deserialize<T>(JsonSerializer.SerializeToUtf8Bytes(model));
        }

        public static T Ok<T>(T model) where T : BaseModel
        {
            model.StatusCode = StaticValues.Success;
            return model;
        }

        public static T Fail<T>(int statusCode, string message) where T : BaseModel, new()
        {
            return new T { StatusCode = statusCode, StatusMessage = message };
        }
    }
}
