/*
 * Describes one event: its name, description, date, place, registration URL, image and submit
 * text, with audit stamps and the status fields of BaseModel.
 */
using System;

namespace VellaVex
{
    public class EventModel : BaseModel
    {
        public int Id { get; set; }
        public string EventName { get; set; }
        public string EventDescription { get; set; }
        public DateTime? EventDate { get; set; }
        public string EventLocation { get; set; }
        public string EventCity { get; set; }
        public string EventState { get; set; }
        public string RegisterUrl { get; set; }
        public string ImageFileName { get; set; }
        /// <summary>
        /// Image is a string here, while PhotoModel and AdvertisementModel hold their image data as
        /// byte[].
        /// </summary>
        public string Image { get; set; }
        public string SubmitText { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreateUser { get; set; }
        public DateTime? LastUpdateDate { get; set; }
        public string LastUpdateUser { get; set; }

    }
}
