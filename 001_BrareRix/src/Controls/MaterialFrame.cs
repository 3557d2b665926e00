using Xamarin.Forms;

namespace BrareRix.Controls
{
    /// <summary>
    /// The card frame of the list items; Frame already gives it CornerRadius, HasShadow and
    /// OutlineColor.
    /// </summary>
    public class MaterialFrame : Frame
    {
    }
}
