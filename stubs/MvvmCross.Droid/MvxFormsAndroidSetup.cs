// Stand-in for MvvmCross.Forms.Droid (not served here): the Forms Android setup (IoC, core app,
// Forms app, presenter, core app Initialize), the Forms view presenter, which hands every request
// on to its Forms page presenter, and the Forms activity that MvvmCross apps derive from.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Views;
using MvvmCross.Forms.Droid.Views;
using MvvmCross.Forms.Platform;
using MvvmCross.Forms.Presenter.Core;
using MvvmCross.Forms.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Logging;
using MvvmCross.Platform.Platform;
using Xamarin.Forms.Platform.Android;

namespace MvvmCross.Forms.Droid.Platform
{
    public abstract class MvxFormsAndroidSetup
    {
        private MvxFormsApplication mFormsApplication;
        private IMvxApplication mApp;
        private bool mInitialized;

        protected MvxFormsAndroidSetup(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        public Context ApplicationContext { get; }

        /// <summary>Made on first read by CreateFormsApplication; Forms is initialised with the
        /// application context first when no activity has done so yet.</summary>
        public MvxFormsApplication FormsApplication
        {
            get
            {
                if (mFormsApplication == null)
                {
                    if (!global::Xamarin.Forms.Forms.IsInitialized)
                    {
                        global::Xamarin.Forms.Forms.Init(ApplicationContext, null);
                    }

                    mFormsApplication = CreateFormsApplication();
                }

                return mFormsApplication;
            }
        }

        /// <summary>Once: InitializeIoC, CreateApp, FormsApplication, CreateViewPresenter
        /// (registered as IMvxViewPresenter and IMvxAndroidViewPresenter), then the core app's
        /// Initialize, which registers its services and app start.</summary>
        public void Initialize()
        {
            if (mInitialized)
            {
                return;
            }

            mInitialized = true;
            InitializeIoC();
            mApp = CreateApp();
            Mvx.RegisterSingleton(mApp);
            _ = FormsApplication; // made before the presenter, which shows its pages
            var presenter = CreateViewPresenter();
            Mvx.RegisterSingleton<IMvxViewPresenter>(presenter);
            Mvx.RegisterSingleton(presenter);
            mApp.Initialize();
        }

        protected abstract IMvxApplication CreateApp();

        protected virtual MvxFormsApplication CreateFormsApplication() => new MvxFormsApplication();

        protected virtual IMvxTrace CreateDebugTrace() => new ConsoleTrace();

        protected virtual IMvxAndroidViewPresenter CreateViewPresenter() => new MvxFormsAndroidViewPresenter(GetViewAssemblies(), FormsApplication);

        /// <summary>The stand-in's own errors go to the console whatever this answers.</summary>
        protected virtual MvxLogProviderType GetDefaultLogProviderType() => MvxLogProviderType.Console;

        /// <summary>IMvxTrace, IMvxViewModelLoader and IMvxNavigationService.</summary>
        protected virtual void InitializeIoC()
        {
            Mvx.RegisterSingleton(CreateDebugTrace());
            var loader = new MvxViewModelLoader();
            Mvx.RegisterSingleton<IMvxViewModelLoader>(loader);
            Mvx.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(null, loader));
        }

        /// <summary>The setup's assembly and the core app's.</summary>
        protected virtual IEnumerable<Assembly> GetViewAssemblies() =>
            new[] { GetType().Assembly, mApp?.GetType().Assembly }.Where(a => a != null).Distinct().ToList();

        private sealed class ConsoleTrace : IMvxTrace
        {
            public void Trace(MvxTraceLevel level, string tag, Func<string> message) => Trace(level, tag, message());

            public void Trace(MvxTraceLevel level, string tag, string message) => Console.WriteLine("[Mvx " + level + "] " + tag + ": " + message);

            public void Trace(MvxTraceLevel level, string tag, string message, params object[] args) => Trace(level, tag, string.Format(message, args));
        }
    }
}

namespace MvvmCross.Forms.Droid.Views
{
    public class MvxFormsAndroidViewPresenter : IMvxAndroidViewPresenter, IMvxFormsViewPresenter
    {
        private readonly List<Assembly> mViewAssemblies;
        private IMvxFormsPagePresenter mFormsPagePresenter;

        public MvxFormsAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies, MvxFormsApplication formsApplication)
        {
            mViewAssemblies = (androidViewAssemblies ?? Enumerable.Empty<Assembly>()).ToList();
            FormsApplication = formsApplication ?? throw new ArgumentNullException(nameof(formsApplication));
        }

        public MvxFormsApplication FormsApplication { get; }

        /// <summary>Made on first read: an MvxFormsPagePresenter over FormsApplication that looks
        /// for pages in the view assemblies.</summary>
        public virtual IMvxFormsPagePresenter FormsPagePresenter
        {
            get => mFormsPagePresenter ?? (mFormsPagePresenter = new MvxFormsPagePresenter(FormsApplication, mViewAssemblies));
            set => mFormsPagePresenter = value;
        }

        public virtual Task Show(MvxViewModelRequest request) => FormsPagePresenter.Show(request);

        public virtual Task<bool> ChangePresentation(MvxPresentationHint hint) => FormsPagePresenter.ChangePresentation(hint);

        public virtual Task<bool> Close(IMvxViewModel viewModel) => FormsPagePresenter.Close(viewModel);
    }

    /// <summary>The Forms activity of an MvvmCross app. OnCreate makes sure that the process's
    /// setup has run (it has when the splash screen came first), so that its FormsApplication
    /// can be loaded.</summary>
    public class MvxFormsAppCompatActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext, GetType().Assembly).EnsureInitialized();
            base.OnCreate(bundle);
        }
    }
}
