/*
 * Holds the registration fields: the login UserId and Password, the UserName and Handle, and an
 * int Id.
 */
namespace VellaVex
{
    public class RegisterModel : BaseModel
    {
        public string UserId { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
        public string Handle { get; set; }
        public int Id { get; set; }
    }
}
