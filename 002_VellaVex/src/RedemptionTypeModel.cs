/*
 * Defines a kind of redemption by its TypeCode, with a description, an optional point value, an
 * Active flag and audit stamps.
 */
using System;

namespace VellaVex
{
    public class RedemptionTypeModel : BaseModel
    {
        public int Id { get; set; }
        public string TypeCode { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable here, unlike the plain int Points of RewardTypeModel.
        /// </summary>
        public int? Points { get; set; }
        public bool Active { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreateUser { get; set; }
        public DateTime? LastUpdateDate { get; set; }
        public string LastUpdateUser { get; set; }
    }
}
