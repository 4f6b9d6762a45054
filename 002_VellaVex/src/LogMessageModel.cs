/*
 * Holds one log entry with its date and message, and names the user twice: as the nullable int
 * UserId_Id and as the string UserId.
 */
using System;

namespace VellaVex
{
    public class LogMessageModel : BaseModel
    {
        public int Id { get; set; }
        public DateTime LogDate { get; set; }
        public int? UserId_Id { get; set; }
        public string UserId { get; set; }
        public string Message { get; set; }
    }
}
