/*
 * Holds email, password, first and last name, and flags marking single sign-on, Google and
 * Facebook users.
 */
namespace BrareRix.ViewModels
{
    public class LoginVm
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public bool IsSso { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool IsGoogleUser { get; set; }
        public bool IsFacebookUser { get; set; }
    }
}
