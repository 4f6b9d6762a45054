/*
 * Holds a user profile: identifiers, handle, description and photo, relationship fields such as
 * IsFriend and InviterUserId, privacy switches, an address with optional coordinates, total points
 * and audit stamps, plus the status fields of BaseModel.
 */
using System;

namespace VellaVex
{
    public class UserModel : BaseModel
    {
        public int Id { get; set; }
        /// <summary>
        /// Here Id is an int and UserId is a string, while in models such as PhotoModel and
        /// RewardModel UserId is an int.
        /// </summary>
        public string UserId { get; set; }
        public string Code { get; set; }
        public string Handle { get; set; }
        public string UserDescription { get; set; }
        public byte[] Photo { get; set; }
        public bool IsFriend { get; set; }
        public bool IsInvited { get; set; }
        public int FriendInviteUserId { get; set; }
        public int UserFriendId { get; set; }
        public int InviterUserId { get; set; }
        public string UserName { get; set; }
        public DateTime? LastLoginDate { get; set; }
        /// <summary>
        /// The Allow flags and DelayPhotoPosting are plain bools, so each is false unless it is
        /// set.
        /// </summary>
        public bool AllowFriending { get; set; }
        public bool AllowPhotoLocationTracking { get; set; }
        public bool AllowProfilePhotoSharing { get; set; }
        public bool AllowAllPhotoSharing { get; set; }
        public bool DelayPhotoPosting { get; set; }
        public bool AllowUseOfProfileAddress { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        /// <summary>
        /// Nullable, so a user with no points total holds null rather than zero.
        /// </summary>
        public int? TotalPoints { get; set; }
        public bool IsLogging { get; set; }
        public bool Active { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreateUser { get; set; }
        public DateTime? LastUpdateDate { get; set; }
        public string LastUpdateUser { get; set; }
    }
}
