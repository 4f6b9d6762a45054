// Stands in for the app's REST server: every route the app calls after App.BaseApiUrl, under /api/, answered
// from an in-memory Store seeded from seed.json. Checks the admin Basic credentials App.xaml.cs sends.
using System.Text;
using VellaVex;
using static ZallanixApi.Store;

namespace ZallanixApi
{
    public static class ApiServer
    {
        /// <summary>
        /// Builds the server with a fresh Store (reachable as app.Services.GetRequiredService&lt;Store&gt;());
        /// pass e.g. --urls http://127.0.0.1:5080.
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            // The app reads and writes with Newtonsoft's defaults, so names stay PascalCase.
            builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
            builder.Services.AddSingleton(Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            var app = builder.Build();

            var adminUser = Environment.GetEnvironmentVariable("ZALLANIX_ADMIN_USER") ?? "ServiceApiAdmin";
            var adminPassword = Environment.GetEnvironmentVariable("ZALLANIX_ADMIN_PASSWORD") ?? "<ADMIN_PASSWORD>";
            var authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(adminUser + ":" + adminPassword));
            // One request at a time, so the store's lists need no locks.
            var gate = new SemaphoreSlim(1);
            app.Use(async (context, next) =>
            {
                if (context.Request.Headers.Authorization != authorization)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await gate.WaitAsync();
                try
                {
                    await next(context);
                }
                finally
                {
                    gate.Release();
                }
            });

            var api = app.MapGroup("/api");

            // Accounts
            api.MapPost("/login", (LoginModel login, Store store) =>
            {
                var user = store.UserByEmail(login.UserId);
                if (user == null || !user.Active || store.Passwords[user.Id] != login.Password)
                    return Fail<LoginModel>(StaticValues.NotFound, "Invalid e-mail or password.");
                user.LastLoginDate = DateTime.Now;
                return Ok(new LoginModel { Id = user.Id, UserId = user.UserId, IsLoggedIn = true });
            });
            api.MapPost("/RegisterUser", (RegisterModel register, Store store) =>
            {
                if (store.UserByEmail(register.UserId) != null)
                    return Fail<RegisterModel>(StaticValues.Failure, "That e-mail is already registered.");
                var user = new UserModel { Id = NextId(store.Users.Select(u => u.Id)), UserId = register.UserId, UserName = register.UserName, Handle = register.Handle, Active = true, CreateDate = DateTime.Now, CreateUser = register.UserId };
                store.Users.Add(user);
                store.Passwords[user.Id] = register.Password;
                return Ok(new RegisterModel { Id = user.Id, UserId = user.UserId, UserName = user.UserName, Handle = user.Handle });
            });
            api.MapPost("/SendResetEmail", (LoginModel login, Store store) =>
            {
                var user = store.UserByEmail(login.UserId);
                if (user == null)
                    return Fail<LoginModel>(StaticValues.NotFound, "No account has that e-mail.");
                store.Email(user.UserId, "Reset your ZallaNix password", $"Hello {user.UserName}, a password reset was asked for the account {user.UserId}. Reply to this e-mail to choose a new password.");
                return Ok(new LoginModel { UserId = user.UserId });
            });
            api.MapGet("/GetUser", (int userId, Store store) =>
            {
                var user = store.User(userId);
                return user == null ? Fail<UserModel>(StaticValues.NotFound, "User not found.") : store.UserView(user);
            });
            // A null in the request leaves the stored value.
            api.MapPost("/UpdateUserProfile", (UserModel update, Store store) =>
            {
                var user = store.User(update.Id);
                if (user == null)
                    return Fail<UserModel>(StaticValues.NotFound, "User not found.");
                user.Handle = update.Handle ?? user.Handle;
                user.UserName = update.UserName ?? user.UserName;
                user.UserDescription = update.UserDescription ?? user.UserDescription;
                user.Address = update.Address ?? user.Address;
                user.City = update.City ?? user.City;
                user.State = update.State ?? user.State;
                user.Zip = update.Zip ?? user.Zip;
                user.Latitude = update.Latitude ?? user.Latitude;
                user.Longitude = update.Longitude ?? user.Longitude;
                user.LastUpdateDate = DateTime.Now;
                return store.UserView(user);
            });
            api.MapPost("/UpdateUserSettings", (UserModel update, Store store) =>
            {
                var user = store.User(update.Id);
                if (user == null)
                    return Fail<UserModel>(StaticValues.NotFound, "User not found.");
                user.AllowFriending = update.AllowFriending;
                user.AllowPhotoLocationTracking = update.AllowPhotoLocationTracking;
                user.AllowAllPhotoSharing = update.AllowAllPhotoSharing;
                user.AllowProfilePhotoSharing = update.AllowProfilePhotoSharing;
                user.DelayPhotoPosting = update.DelayPhotoPosting;
                user.AllowUseOfProfileAddress = update.AllowUseOfProfileAddress;
                user.LastUpdateDate = DateTime.Now;
                user.LastUpdateUser = update.LastUpdateUser;
                return store.UserView(user);
            });
            api.MapGet("/GetProfilePhoto", (int userId, Store store) =>
            {
                var user = store.User(userId);
                return user == null ? Fail<PhotoModel>(StaticValues.NotFound, "User not found.") : Ok(new PhotoModel { UserId = user.Id, Photo = user.Photo, IsProfilePhoto = true });
            });
            api.MapPost("/UpdateProfilePhoto", (PhotoModel photo, Store store) =>
            {
                var user = store.User(photo.UserId);
                if (user == null)
                    return Fail<PhotoModel>(StaticValues.NotFound, "User not found.");
                user.Photo = photo.Photo;
                return Ok(new PhotoModel { UserId = user.Id, FileName = photo.FileName, IsProfilePhoto = true });
            });

            // Photos
            api.MapPost("/AddUserPhoto", (PhotoModel photo, Store store) =>
            {
                if (store.User(photo.UserId) == null)
                    return Fail<PhotoModel>(StaticValues.NotFound, "User not found.");
                if (store.Photos.Count(p => p.UserId == photo.UserId && p.CreateDate >= DateTime.Today) >= DailyPostLimit)
                    return Fail<PhotoModel>(StaticValues.DailyLimitExceeded, $"You have posted {DailyPostLimit} photos today, the daily limit. Post again tomorrow.");
                photo.Id = NextId(store.Photos.Select(p => p.Id));
                photo.CreateDate = DateTime.Now;
                photo.ThumbnailPhoto = photo.Photo;
                photo.Active = true;
                photo.Points = 0;
                // The upload's points and the distance's, doubled for the shirt.
                foreach (var rewardType in store.RewardTypes.Where(t => t.RewardCode == StaticValues.UploadTaggedPhoto || t.RewardCode == photo.RewardCode))
                {
                    var points = photo.HasZallaNixShirt ? rewardType.Points * 2 : rewardType.Points;
                    store.Rewards.Add(new RewardModel { Id = NextId(store.Rewards.Select(r => r.Id)), UserId = photo.UserId, RewardTypeId = rewardType.Id, RewardDate = DateTime.Now, Points = points, UserPhotoId = photo.Id });
                    photo.Points += points;
                }
                store.Photos.Add(photo);
                return Ok(new PhotoModel { Id = photo.Id, UserId = photo.UserId, Points = photo.Points });
            });
            api.MapGet("/GetRecentPhotos", (int userId, int startId, int pageSize, Store store) =>
                PageDown(store.Photos.Where(p => store.IsVisible(p, userId)), startId).Take(pageSize).Select(p => store.View(p, userId)).ToList());
            api.MapGet("/GetFriendsPhotos", (int userId, int startId, int pageSize, Store store) =>
                PageDown(store.Photos.Where(p => store.IsVisible(p, userId) && store.IsFriend(userId, p.UserId)), startId).Take(pageSize).Select(p => store.View(p, userId)).ToList());
            api.MapGet("/GetUserPhotos", (int userId, int startId, Store store) =>
                PageDown(store.Photos.Where(p => p.Active && !p.IsProfilePhoto && p.UserId == userId), startId).Take(store.Setting.PageSize ?? int.MaxValue).Select(p => store.View(p, userId)).ToList());
            api.MapGet("/GetPhoto", (int id, int userId, Store store) => store.Photo(id, userId));
            api.MapGet("/GetFullSizePhoto", (int id, int userId, Store store) => store.Photo(id, userId));
            api.MapGet("/GetRoundedThumbnailPhoto", (int id, Store store) => store.Photo(id, 0));
            // HomePage pages down from the newest with GetMapPhotos and forward from its last id with UpdateMapPhotos.
            api.MapGet("/GetMapPhotos", (int id, int pageSize, Store store) =>
                PageDown(store.MapPhotos(), id).Take(pageSize).Select(p => store.View(p, 0)).ToList());
            api.MapGet("/UpdateMapPhotos", (int id, int pageSize, Store store) =>
                store.MapPhotos().Where(p => p.Id > id).OrderBy(p => p.Id).Take(pageSize).Select(p => store.View(p, 0)).ToList());
            api.MapPost("/DeletePhoto", (PhotoModel photo, Store store) =>
            {
                var stored = store.Photos.FirstOrDefault(p => p.Id == photo.Id && p.UserId == photo.UserId && p.Active);
                if (stored == null)
                    return Fail<PhotoModel>(StaticValues.NotFound, "Photo not found.");
                stored.Active = false;
                return Ok(new PhotoModel { Id = stored.Id, UserId = stored.UserId });
            });
            api.MapPost("/AcknowlegePhoto", (AcknowledgePhotoModel cheer, Store store) =>
            {
                if (!store.Acknowledgements.Any(a => a.UserId == cheer.UserId && a.UserPhotoId == cheer.UserPhotoId))
                {
                    cheer.Id = NextId(store.Acknowledgements.Select(a => a.Id));
                    cheer.CreateDate = DateTime.Now;
                    store.Acknowledgements.Add(cheer);
                }
                return Ok(cheer);
            });
            api.MapPost("/DeleteUserPhotoAcknowlege", (AcknowledgePhotoModel cheer, Store store) =>
                store.Acknowledgements.RemoveAll(a => a.UserId == cheer.UserId && a.UserPhotoId == cheer.UserPhotoId) > 0
                    ? Ok(cheer) : Fail<AcknowledgePhotoModel>(StaticValues.NotFound, "No cheer to remove."));

            // Buddies
            api.MapGet("/GetFriendUsers", (int userId, Store store) =>
            {
                var rows = new List<UserModel>();
                foreach (var friend in store.Users.Where(u => store.IsFriend(userId, u.Id)))
                {
                    var row = Ok(Copy(friend));
                    row.IsFriend = true;
                    row.UserFriendId = friend.Id;
                    row.FriendInviteUserId = userId;
                    rows.Add(row);
                }
                // Invites received and not answered.
                foreach (var inviter in store.Users.Where(u => store.IsInvited(u.Id, userId) && !store.IsFriend(userId, u.Id)))
                {
                    var row = Ok(Copy(inviter));
                    row.IsInvited = true;
                    row.InviterUserId = inviter.Id;
                    row.FriendInviteUserId = userId;
                    rows.Add(row);
                }
                return rows;
            });
            api.MapGet("/GetNonFriendUsers", (int userId, Store store) =>
                store.Users.Where(u => u.Active && u.Id != userId && !store.IsFriend(userId, u.Id)).Select(u =>
                {
                    var row = Ok(Copy(u));
                    row.IsInvited = store.IsInvited(userId, u.Id);
                    return row;
                }).ToList());
            api.MapPost("/AddUserInvite", (UserInviteModel invite, Store store) =>
            {
                if (!store.IsInvited(invite.InviterUserId, invite.UserId))
                {
                    invite.Id = NextId(store.UserInvites.Select(i => i.Id));
                    invite.CreateDate = DateTime.Now;
                    store.UserInvites.Add(invite);
                }
                return Ok(invite);
            });
            api.MapPost("/DeleteUserInvite", (UserInviteModel invite, Store store) =>
                store.UserInvites.RemoveAll(i => i.UserId == invite.UserId && i.InviterUserId == invite.InviterUserId) > 0
                    ? Ok(invite) : Fail<UserInviteModel>(StaticValues.NotFound, "No invite to remove."));
            api.MapPost("/AddUserFriend", (UserFriendModel friend, Store store) =>
            {
                if (!store.IsFriend(friend.UserId, friend.UserFriendId))
                {
                    friend.Id = NextId(store.UserFriends.Select(f => f.Id));
                    friend.CreateDate = DateTime.Now;
                    store.UserFriends.Add(friend);
                }
                store.UserInvites.RemoveAll(i => (i.UserId == friend.UserId && i.InviterUserId == friend.UserFriendId) || (i.UserId == friend.UserFriendId && i.InviterUserId == friend.UserId));
                return Ok(friend);
            });
            api.MapPost("/DeleteUserFriend", (UserFriendModel friend, Store store) =>
                store.UserFriends.RemoveAll(f => (f.UserId == friend.UserId && f.UserFriendId == friend.UserFriendId) || (f.UserId == friend.UserFriendId && f.UserFriendId == friend.UserId)) > 0
                    ? Ok(friend) : Fail<UserFriendModel>(StaticValues.NotFound, "No buddy to remove."));
            api.MapPost("/AddInvite", (InviteModel invite, Store store) =>
            {
                invite.Id = NextId(store.Invites.Select(i => i.Id));
                invite.CreateDate = DateTime.Now;
                store.Invites.Add(invite);
                store.Email(invite.EmailTo, invite.EmailSubject, invite.EmailMessage);
                return Ok(invite);
            });

            // Rewards and the rest
            api.MapGet("/GetRewardTypes", (Store store) => store.RewardTypes);
            api.MapGet("/GetRedemptionTypes", (Store store) => store.RedemptionTypes);
            api.MapGet("/GetUncashedRedemptions", (int userId, Store store) =>
                store.Redemptions.Where(r => r.UserId == userId && !r.Voided && !r.IsCashed && r.RedemptionDate >= DateTime.Now.AddDays(-7)).ToList());
            api.MapPost("/AddRedemption", (RedemptionModel redemption, Store store) =>
            {
                var type = store.RedemptionTypes.FirstOrDefault(t => t.TypeCode == redemption.RedemptionType);
                if (type == null || store.TotalPoints(redemption.UserId) < type.Points.GetValueOrDefault())
                    return Fail<RedemptionModel>(StaticValues.Failure, "Not enough points for that reward.");
                redemption.Id = NextId(store.Redemptions.Select(r => r.Id));
                redemption.PointsRedeemed = type.Points.GetValueOrDefault();
                redemption.RedemptionDate = DateTime.Now;
                redemption.RedemptionCode = type.TypeCode + "-" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
                store.Redemptions.Add(redemption);
                return Ok(redemption);
            });
            api.MapGet("/GetSettings", (Store store) => Ok(store.Setting));
            // The app asks with appLocation=RWPICS but looks in the answer for every page's ad, so all active ads are sent.
            api.MapGet("/GetAdvertisements", (Store store) => store.Advertisements.Where(a => a.Active).ToList());
            api.MapGet("/GetEvents", (Store store) => store.Events);
            api.MapPost("/AddLogMessage", (LogMessageModel log, Store store) =>
            {
                log.Id = NextId(store.LogMessages.Select(l => l.Id));
                log.LogDate = DateTime.Now;
                store.LogMessages.Add(log);
                Console.WriteLine($"Log {log.LogDate:u} {log.UserId} ({log.UserId_Id}): {log.Message}");
                return Ok(log);
            });

            return app;
        }
    }
}
