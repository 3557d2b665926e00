/*
 * Pairs an email id with an account PIN string as plain data.
 */
namespace BrareRix.ViewModels
{
    public class UserAccountPinVm
    {
        public string EmailId { get; set; }
        public string AccountPin { get; set; }
    }
}
