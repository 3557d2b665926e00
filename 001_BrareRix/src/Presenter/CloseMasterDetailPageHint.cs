using MvvmCross.Core.ViewModels;

namespace BrareRix.Presenter
{
    /// <summary>
    /// Asks the presenter to close the master of the master-detail page that shows ViewModel.
    /// </summary>
    public class CloseMasterDetailPageHint : MvxPresentationHint
    {
        public IMvxViewModel ViewModel { get; set; }
    }
}
