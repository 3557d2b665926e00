/*
 * Result wrapper that pairs an error message with a User object.
 */
using BrareRix.Models;

namespace BrareRix.ViewModels
{
    public class UserVm
    {
        public string ErrorMessage { get; set; }
        public User UserData { get; set; }
    }
}
