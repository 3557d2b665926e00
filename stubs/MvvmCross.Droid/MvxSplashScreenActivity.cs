// Stand-in for MvvmCross.Droid (not served here): the Android view presenter contract, the process's
// setup singleton and the splash screen activity, which initialises the setup and then navigates.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Platform;
using MvvmCross.Forms.Droid.Platform;
using MvvmCross.Platform;

namespace MvvmCross.Droid.Views
{
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
    }

    public class MvxSplashScreenActivity : Activity
    {
        private readonly int mResourceId;
        private bool mNavigated;

        protected MvxSplashScreenActivity(int resourceId)
        {
            mResourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(mResourceId);
        }

        /// <summary>The first resume initialises the process's setup (once) and navigates.</summary>
        protected override void OnResume()
        {
            base.OnResume();
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext, GetType().Assembly).EnsureInitialized();
            if (!mNavigated)
            {
                mNavigated = true;
                TriggerFirstNavigate();
            }
        }

        /// <summary>Starts the IMvxAppStart that the core app registered.</summary>
        protected virtual void TriggerFirstNavigate() => Mvx.Resolve<IMvxAppStart>().Start();
    }
}

namespace MvvmCross.Droid.Platform
{
    public sealed class MvxAndroidSetupSingleton
    {
        private static readonly object mGate = new object();
        private static MvxAndroidSetupSingleton mInstance;

        private MvxAndroidSetupSingleton(MvxFormsAndroidSetup setup)
        {
            Setup = setup;
        }

        public MvxFormsAndroidSetup Setup { get; }

        /// <summary>The process's one setup. The first call builds the one class deriving from
        /// MvxFormsAndroidSetup in setupAssembly (null: in every loaded assembly) with the
        /// application context.</summary>
        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext, Assembly setupAssembly = null)
        {
            lock (mGate)
            {
                if (mInstance == null)
                {
                    var types = (setupAssembly == null ? AppDomain.CurrentDomain.GetAssemblies() : new[] { setupAssembly })
                        .SelectMany(LoadableTypes).Where(t => !t.IsAbstract && typeof(MvxFormsAndroidSetup).IsAssignableFrom(t)).ToList();
                    if (types.Count != 1)
                    {
                        throw new InvalidOperationException("Expected one MvxFormsAndroidSetup class, found " + types.Count);
                    }

                    mInstance = new MvxAndroidSetupSingleton((MvxFormsAndroidSetup)Activator.CreateInstance(types[0], applicationContext.ApplicationContext));
                }

                return mInstance;
            }
        }

        /// <summary>Forgets the setup, so that a second start in the same process builds a new one.</summary>
        public static void ClearSingleton()
        {
            lock (mGate)
            {
                mInstance = null;
            }
        }

        /// <summary>Runs the setup's Initialize the first time only.</summary>
        public void EnsureInitialized()
        {
            lock (mGate)
            {
                Setup.Initialize();
            }
        }

        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
