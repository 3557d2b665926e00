/*
 * Configures MvvmCross for the Android Forms app by supplying the core and Forms applications, the
 * custom presenter, console logging and a trace that discards output. MvxFormsAndroidSetup calls
 * these overrides during startup. InitializeIoC adds PlatformService to the container after the
 * base registrations.
 */
using System;
using Android.Content;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Views;
using MvvmCross.Forms.Droid.Platform;
using MvvmCross.Forms.Platform;
using MvvmCross.Forms.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using BrareRix.Behavior;
using BrareRix.Droid.Presenter;
using BrareRix.Droid.Services;
using BrareRix.Services;
using BrareRix.ViewModels;
using Xamarin.Forms;

namespace BrareRix.Droid


{
    public class Setup : MvxFormsAndroidSetup
    {
        public Setup(Context applicationContext) : base(applicationContext)
        {
        }


        protected override IMvxApplication CreateApp()
        {
            return new CoreApp();
        }

        protected override MvxFormsApplication CreateFormsApplication()
        {
            return new App();
        }

        protected override IMvxTrace CreateDebugTrace()
        {
            return new DebugTrace();
        }

        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            var presenter = new MvxCustomAndroidPresenter(GetViewAssemblies(), FormsApplication);
            // Registering the presenter under IMvxFormsViewPresenter lets other code resolve the
            // same instance that this method returns to the setup.
            Mvx.RegisterSingleton<IMvxFormsViewPresenter>(presenter);
            return presenter;
        }
       
        protected override MvvmCross.Platform.Logging.MvxLogProviderType GetDefaultLogProviderType() =>
           MvvmCross.Platform.Logging.MvxLogProviderType.Console;


        protected override void InitializeIoC()
        {
            // The base call must come first so the container is ready before PlatformService is
            // registered. Constructing the service here also builds its currency map at startup.
            base.InitializeIoC();
         
            Mvx.RegisterSingleton<IPlatformService>(new PlatformService());
        }     
    }



    /// <summary>
    /// Receives MvvmCross trace calls and writes nothing; the two overloads with a plain message
    /// have empty bodies.
    /// </summary>
    public class DebugTrace : IMvxTrace
    {
        public void Trace(MvxTraceLevel level, string tag, Func<string> message)
        {
        }

        public void Trace(MvxTraceLevel level, string tag, string message)
        {
        }

        public void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
        {
            try
            {
            }
            catch (FormatException)
            {
                Trace(MvxTraceLevel.Error, tag, "Exception during trace of {0} {1}", level, message);
            }
        }
    }
}
