/*
 * Links a user photo id to a user id and a type id, with creation stamps and the status fields of
 * BaseModel.
 */
using System;

namespace VellaVex
{
    public class AcknowledgePhotoModel : BaseModel
    {
        public int Id { get; set; }
        public int UserPhotoId { get; set; }
        public int UserId { get; set; }
        public int TypeId { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreateUser { get; set; }
    }
}
