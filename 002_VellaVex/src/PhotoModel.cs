/*
 * Describes one user photo with its image and thumbnail bytes, location, description and rating,
 * reward and points data, and friend, invite and acknowledgement flags, plus the status fields of
 * BaseModel.
 */
using System;

namespace VellaVex
{
    public class PhotoModel : BaseModel
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string Handle { get; set; }
        public string FileName { get; set; }
        public byte[] Photo { get; set; }
        public byte[] ThumbnailPhoto { get; set; }
        public bool IsProfilePhoto { get; set; }
        /// <summary>
        /// Latitude and Longitude are nullable decimals, so a photo without coordinates holds null
        /// in both.
        /// </summary>
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        public string Address { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable short, so it stays null when no rating is set.
        /// </summary>
        public short? Rating { get; set; }
        public bool DelayPost { get; set; }
        public bool HasZallaNixShirt { get; set; }
        public bool PersonalRecord { get; set; }
        public string RewardCode { get; set; }
        public int Points { get; set; }
        public bool IsFriend { get; set; }
        public bool IsInvited { get; set; }
        public bool IsAcknowledged { get; set; }
        /// <summary>
        /// A plain int, so it is 0 until it is filled.
        /// </summary>
        public int AcknowledgeCount { get; set; }
        public bool Active { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreateUser { get; set; }
    }
}
