/*
 * Pairs an email id with a password as plain data.
 */
namespace BrareRix.ViewModels
{
    public class ChangePasswordVm
    {
        public string EmailId { get; set; }
        public string Password { get; set; }
    }
}
