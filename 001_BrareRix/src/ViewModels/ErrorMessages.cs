/*
 * Wraps a single error message string in a settable property.
 */
namespace BrareRix.ViewModels
{
    public class ErrorMessages
    {
        public string ErrorMessage { get; set; }
    }
}
