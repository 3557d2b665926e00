/*
 * Shared bases for MvvmCross Forms pages that hide the navigation bar and use the iOS safe area.
 * The content page turns safe area on in its constructor and again on binding-context changes for
 * iPhone X devices. The master-detail page turns it on only when the platform service reports an
 * iPhone X.
 */
using MvvmCross.Forms.Views;
using MvvmCross.Platform;
using BrareRix.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace BrareRix.Pages.Base
{
    public abstract class BasePage<TViewModel> : MvxContentPage<TViewModel> where TViewModel : MvvmCross.Core.ViewModels.MvxViewModel
    {
        public BasePage()
        {
            On<iOS>().SetUseSafeArea(true);
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnBindingContextChanged()
        {
            // IPlatformService is resolved through Mvx on each binding change, so it must be
            // registered before any page binds.
            if (Mvx.Resolve<IPlatformService>().IsIphoneX())
            {
                On<iOS>().SetUseSafeArea(true);
            }
            base.OnBindingContextChanged();
        }
    }

    public abstract class BaseMasterDetailPage<TViewModel> : MvxMasterDetailPage<TViewModel> where TViewModel : MvvmCross.Core.ViewModels.MvxViewModel
    {

        public BaseMasterDetailPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            if (Mvx.Resolve<IPlatformService>().IsIphoneX())
            {
                On<iOS>().SetUseSafeArea(true);
            }
        }
    }
}
