using BrareRix.Helper;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace BrareRix
{
    /// <summary>
    /// Registers the repositories and services that the view models take, and the first screen.
    /// Each view model gets its own repositories, since each sets itself as their ViewModelAction.
    /// </summary>
    public class CoreApp : MvxApplication
    {
        public override void Initialize()
        {
            Mvx.RegisterType<IAccountRepository, AccountRepository>();
            Mvx.RegisterType<IUserPreferencesRepository, UserPreferencesRepository>();
            Mvx.RegisterType<ISubscriptionRepository, SubscriptionRepository>();
            Mvx.RegisterType<IBudgetRepository, BudgetRepository>();
            Mvx.RegisterType<IDreamRepository, DreamRepository>();
            Mvx.RegisterType<IInfrastructureRepository, InfrastructureRepository>();
            Mvx.RegisterType<IProfileRepository, ProfileRepository>();
            Mvx.RegisterType<IYodleeRepository, YodleeRepository>();

            Mvx.RegisterSingleton<IDialogService>(new DialogService());
            Mvx.RegisterSingleton<ICacheService>(new CacheService());
            Mvx.RegisterType<IInAppBillingService, InAppBillingService>();

            RegisterAppStart(new CoreAppStart());
        }
    }

    /// <summary>
    /// Onboarding until it is done; after that the screen that OnBoardingViewModel.GetStarted
    /// chooses: login, PIN login or PIN setup.
    /// </summary>
    public class CoreAppStart : IMvxAppStart
    {
        public async void Start(object hint = null)
        {
            if (AppSettings.OnboardingDone)
            {
                await Mvx.IocConstruct<OnBoardingViewModel>().GetStarted();
            }
            else
            {
                await Mvx.Resolve<IMvxNavigationService>().Navigate<OnBoardingViewModel>();
            }
        }
    }
}
