// Stand-in for MvvmCross (not served here): the core application, which registers services and the
// IMvxAppStart, and an app start that navigates to the first view model.
using MvvmCross.Core.Navigation;
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxApplication
    {
        void Initialize();
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        public virtual void Start(object hint = null) => MvxLog.Observe(Mvx.Resolve<IMvxNavigationService>().Navigate<TViewModel>(), "app start");
    }

    public class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel => RegisterAppStart(new MvxAppStart<TViewModel>());

        protected void RegisterAppStart(IMvxAppStart appStart) => Mvx.RegisterSingleton(appStart);

        /// <summary>TAppStart is built through IoC on first use, so its constructor may take services.</summary>
        protected void RegisterCustomAppStart<TAppStart>() where TAppStart : class, IMvxAppStart =>
            Mvx.LazyConstructAndRegisterSingleton<IMvxAppStart, TAppStart>();
    }
}
