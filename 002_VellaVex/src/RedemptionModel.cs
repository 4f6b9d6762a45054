/*
 * Records one redemption by a user: the code and its type, the points redeemed, the date, and the
 * Voided and IsCashed flags, plus the status fields of BaseModel.
 */
using System;

namespace VellaVex
{
    public class RedemptionModel : BaseModel
    {
        public int Id { get; set; }
        /// <summary>
        /// Nullable, so a redemption can carry no code id at all.
        /// </summary>
        public int? RedemptionCodeId { get; set; }
        public string RedemptionCode { get; set; }
        public string RedemptionType { get; set; }
        public int UserId { get; set; }
        public DateTime RedemptionDate { get; set; }
        public int PointsRedeemed { get; set; }
        public bool Voided { get; set; }
        public bool IsCashed { get; set; }
        public string LastUpdateUser { get; set; }
        public DateTime? LastUpdateDate { get; set; }
    }
}
