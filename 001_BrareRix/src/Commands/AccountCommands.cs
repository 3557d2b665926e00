/*
 * Request bodies for account calls: registration sends the email and password with the platform
 * name and device id, and LoginBindingModel carries no fields.
 */
namespace BrareRix.Commands
{
    public class LoginBindingModel
    {
    }

    public class RegisterBindingModel
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public PlatformInformation PlatformInformation { get; set; }
    }

    public class PlatformInformation
    {
        public string Platform { get; set; }
        public string DeviceID { get; set; }
    }
}
