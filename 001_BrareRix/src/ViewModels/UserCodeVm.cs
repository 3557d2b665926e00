/*
 * Holds only an email id, as a single-property data holder.
 */
namespace BrareRix.ViewModels
{
    public class UserCodeVm
    {
        public string EmailId { get; set; }
    }
}
