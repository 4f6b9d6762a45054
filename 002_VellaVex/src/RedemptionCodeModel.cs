/*
 * Holds one redemption code with its type id, assignment and redemption dates, assigned user and
 * Void flag; unlike most models here it does not inherit BaseModel, so it has no StatusCode or
 * StatusMessage.
 */
using System;

namespace VellaVex
{
    public class RedemptionCodeModel
    {

        public int Id { get; set; }
        public int RedemptionTypeId { get; set; }
        public string Code { get; set; }
        public bool IsAssigned { get; set; }
        public bool Void { get; set; }
        public DateTime? AssignedDate { get; set; }
        public DateTime? RedeemedDate { get; set; }
        public string AssignedUser { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreateUser { get; set; }
    }
}
