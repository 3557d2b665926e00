/*
 * Plain holder for a user's email, phone and available balance.
 */
namespace BrareRix.ViewModels
{
    public class UserInfo
    {
        public string Email { get; set; }
        public string Phone { get; set; }
        public double AvailableBalance { get; set; }
    }
}
