/*
 * Pairs a UserId with an InviterUserId and carries a name, a handle and photo bytes, with creation
 * stamps and the status fields of BaseModel.
 */
using System;

namespace VellaVex
{
    public class UserInviteModel : BaseModel
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int InviterUserId { get; set; }
        public string UserName { get; set; }
        public string Handle { get; set; }
        public byte[] Photo { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreateUser { get; set; }
    }
}
