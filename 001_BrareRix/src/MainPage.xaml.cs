/*
 * Code-behind for a content page whose constructor only loads its XAML layout.
 */
using Xamarin.Forms;

namespace BrareRix
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
