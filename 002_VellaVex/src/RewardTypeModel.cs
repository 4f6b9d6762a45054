/*
 * Defines a kind of reward by its RewardCode, with a point value, a description, an Active flag
 * and audit stamps.
 */
using System;

namespace VellaVex
{
    public class RewardTypeModel : BaseModel
    {
        public int Id { get; set; }
        public string RewardCode { get; set; }
        /// <summary>
        /// A plain int, so it is 0 when no value is set.
        /// </summary>
        public int Points { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreateUser { get; set; }
        public DateTime? LastUpdateDate { get; set; }
        public string LastUpdateUser { get; set; }
    }
}
