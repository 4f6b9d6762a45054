/*
 * Records points given to a user for a reward type on a date, optionally tied to a photo through
 * UserPhotoId, with a Void flag and the status fields of BaseModel.
 */
using System;

namespace VellaVex
{
    public class RewardModel : BaseModel
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int RewardTypeId { get; set; }
        public DateTime RewardDate { get; set; }
        public int Points { get; set; }
        public bool Void { get; set; }
        public int? UserPhotoId { get; set; }
        public DateTime? LastUpdateDate { get; set; }
        public string LastUpdateUser { get; set; }
    }
}
