/*
 * Links a user to another user through UserFriendId, with creation stamps and the status fields of
 * BaseModel.
 */
using System;

namespace VellaVex
{
    public class UserFriendModel : BaseModel
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int UserFriendId { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreateUser { get; set; }
    }
}
