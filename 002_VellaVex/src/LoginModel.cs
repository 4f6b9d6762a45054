/*
 * Holds login credentials, an IsLoggedIn flag, and an int Id alongside the string UserId.
 */
namespace VellaVex
{
    public class LoginModel : BaseModel
    {
        public bool IsLoggedIn { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public int Id { get; set; }
    }
}
