/*
 * Holds the status code and message that every model here except RedemptionCodeModel inherits.
 */
namespace VellaVex
{
    public class BaseModel
    {
        public int StatusCode { get; set; }
        public string StatusMessage { get; set; }
    }
}
