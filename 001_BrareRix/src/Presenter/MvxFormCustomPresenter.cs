using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Forms.Platform;
using MvvmCross.Forms.Presenter.Core;
using MvvmCross.Forms.Views;
using Xamarin.Forms;

namespace BrareRix.Presenter
{
    /// <summary>
    /// Shows pages as the base presenter does, clearing the stack for a request that carries the
    /// ClearStackAndShowPage key, and closes the master on a CloseMasterDetailPageHint.
    /// </summary>
    public class MvxFormCustomPresenter : MvxFormsPagePresenter
    {
        public MvxFormCustomPresenter(MvxFormsApplication formsApplication) : base(formsApplication)
        {
        }

        public override Task Show(MvxViewModelRequest request)
        {
            return ShowPage(request, request.PresentationValues.ContainsKey("ClearStackAndShowPage"));
        }

        public override Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            if (hint is CloseMasterDetailPageHint closeHint)
            {
                var masterDetail = Pages(FormsApplication.MainPage).OfType<MasterDetailPage>()
                    .FirstOrDefault(page => Pages(page).Any(p => (p as IMvxFormsView)?.ViewModel == closeHint.ViewModel));
                if (masterDetail != null)
                {
                    masterDetail.IsPresented = false;
                }
                return Task.FromResult(masterDetail != null);
            }
            return base.ChangePresentation(hint);
        }
    }
}
