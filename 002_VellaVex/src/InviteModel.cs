/*
 * Records an email invitation from a user, with its recipient, subject, message, creation stamps
 * and the status fields of BaseModel.
 */
using System;

namespace VellaVex
{
    public class InviteModel : BaseModel
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string EmailTo { get; set; }
        public string EmailSubject { get; set; }
        public string EmailMessage { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreateUser { get; set; }
    }
}
