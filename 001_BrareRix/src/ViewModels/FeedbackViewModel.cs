using System.Threading.Tasks;
using BrareRix.ViewModels.Base;
using MvvmCross.Core.Navigation;
using BrareRix.Services;
using Xamarin.Forms;

namespace BrareRix.ViewModels
{
    /// <summary>
    /// Shows an embedded feedback form. The page is given only the form address held in
    /// FeedbackUrl.
    /// </summary>
    public class FeedbackViewModel : BaseViewModel
    {
        /// <summary>
        /// The view loads this value as a web address.
        /// </summary>
        private string mFeedbackUrl = "https://forms.example/feedback";
        public string FeedbackUrl
        {
            get => mFeedbackUrl;
            set => SetProperty(ref mFeedbackUrl, value);
        }

        public FeedbackViewModel(IMvxNavigationService navigationService, IDialogService dialogService) : base(navigationService, dialogService)
        {
            
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override Task Initialize()
        {
            return base.Initialize();
        }
    }
}
