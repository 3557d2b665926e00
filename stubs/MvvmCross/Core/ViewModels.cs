// Stand-in for MvvmCross (not served here): property change base, view models and their lifecycle, and
// the 5.x ShowViewModel/Close/ChangePresentation helpers (through IMvxNavigationService).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised on the calling thread in this stub, unlike MvvmCross, which can
        /// marshal property change notifications onto the UI thread.
        /// </summary>
        public void RaisePropertyChanged([CallerMemberName] string whichProperty = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty));

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }

    public interface IMvxViewModel
    {
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
        void Init(IMvxBundle parameters);
        void Start();
        void Prepare();
        Task Initialize();
    }

    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public interface IMvxViewModelResult<TResult> : IMvxViewModel
    {
        TaskCompletionSource<object> CloseCompletionSource { get; set; }
    }

    public interface IMvxViewModel<TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
    {
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewCreated()
        {
        }

        public virtual void ViewAppearing()
        {
        }

        public virtual void ViewAppeared()
        {
        }

        public virtual void ViewDisappearing()
        {
        }

        public virtual void ViewDisappeared()
        {
        }

        public virtual void ViewDestroy(bool viewFinishing = true)
        {
        }

        /// <summary>
        /// Only InitFromBundle runs here, unlike MvvmCross, which also calls the view model's
        /// public Init methods by reflection and fills their parameters from the bundle's values.
        /// </summary>
        public void Init(IMvxBundle parameters) => InitFromBundle(parameters ?? new MvxBundle());

        public virtual void Start()
        {
        }

        public virtual void Prepare()
        {
        }

        public virtual Task Initialize() => Task.CompletedTask;

        /// <summary>Gets the parameter values (e.g. ShowViewModel's object) as strings.</summary>
        protected virtual void InitFromBundle(IMvxBundle parameters)
        {
        }

        internal virtual void OnClosed()
        {
        }

        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null, IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel =>
            MvxLog.Observe(Navigator.Navigate(typeof(TViewModel), MvxBundle.FromObject(parameterValuesObject), presentationBundle, null), "ShowViewModel");

        protected bool ShowViewModel<TViewModel, TInit>(TInit parameter, IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel<TInit> =>
            MvxLog.Observe(Navigator.Navigate(typeof(TViewModel), null, presentationBundle, vm => ((IMvxViewModel<TInit>)vm).Prepare(parameter)), "ShowViewModel");

        protected bool Close(IMvxViewModel viewModel) => MvxLog.Observe(Mvx.Resolve<IMvxNavigationService>().Close(viewModel), "Close");

        protected bool ChangePresentation(MvxPresentationHint hint) =>
            MvxLog.Observe(Mvx.Resolve<IMvxNavigationService>().ChangePresentation(hint), "ChangePresentation");

        private static MvxNavigationService Navigator => Mvx.Resolve<IMvxNavigationService>() as MvxNavigationService
            ?? throw new InvalidOperationException("ShowViewModel needs an MvxNavigationService registered as IMvxNavigationService");
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModelResult<TResult> : MvxViewModel, IMvxViewModelResult<TResult>
    {
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        /// <summary>Closed without a result (e.g. back button): the caller gets default(TResult).</summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
            if (viewFinishing)
            {
                OnClosed();
            }
        }

        internal override void OnClosed()
        {
            var completion = CloseCompletionSource;
            CloseCompletionSource = null;
            // When the view model is closed without a result, the awaiting caller gets
            // default(TResult) in this stub, unlike MvvmCross, which cancels the completion source
            // so that the caller's await is cancelled.
            completion?.TrySetResult(default(TResult));
        }
    }

    public abstract class MvxViewModel<TParameter, TResult> : MvxViewModelResult<TResult>, IMvxViewModel<TParameter, TResult>
    {
        public abstract void Prepare(TParameter parameter);
    }
}
