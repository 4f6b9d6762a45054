/*
 * Carries one advertisement's description, location, image bytes and URL, with an Active flag,
 * audit stamps and the status fields of BaseModel.
 */
using System;

namespace VellaVex
{
    public class AdvertisementModel : BaseModel
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// Nullable, so a frequency that was never set is null rather than zero.
        /// </summary>
        public int? Frequency { get; set; }
        public string FileName { get; set; }
        public byte[] Image { get; set; }
        public string Url { get; set; }
        public bool Active { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreateUser { get; set; }
        public DateTime? LastUpdateDate { get; set; }
        public string LastUpdateUser { get; set; }
    }
}
