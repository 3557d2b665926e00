// Stand-in for MvvmCross (not served here): navigation service (builds the view model via IoC, runs
// Prepare/Initialize, hands the request to the registered presenter, returns close results), on
// the main thread, as MvvmCross' view dispatcher does.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Forms.Views;
using MvvmCross.Platform;
using Xamarin.Forms;

namespace MvvmCross.Core.Views
{
    public interface IMvxViewPresenter
    {
        Task Show(MvxViewModelRequest request);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}

namespace MvvmCross.Core.Navigation
{
    /// <summary>
    /// Unlike the MvvmCross navigation service, this contract has no path-based Navigate, no
    /// CanNavigate and no before or after navigate and close events.
    /// </summary>
    public interface IMvxNavigationService
    {
        Task Navigate<TViewModel>(IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel;
        Task Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel<TParameter>;
        Task<TResult> Navigate<TViewModel, TResult>(IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModelResult<TResult>;
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel<TParameter, TResult>;
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxViewModelLoader mLoader;

        public MvxNavigationService(object navigationCache = null, IMvxViewModelLoader loader = null)
        {
            // The navigationCache argument is ignored in this stub.
            mLoader = loader;
        }

        /// <summary>IMvxViewPresenter, else IMvxFormsViewPresenter, else IMvxFormsPagePresenter.</summary>
        protected virtual IMvxViewPresenter Presenter =>
            (Mvx.TryResolve(out IMvxViewPresenter presenter) ? presenter : null)
            ?? (Mvx.TryResolve(out IMvxFormsViewPresenter viewPresenter) ? viewPresenter : (IMvxViewPresenter)null)
            ?? (Mvx.TryResolve(out IMvxFormsPagePresenter pagePresenter) ? pagePresenter : (IMvxViewPresenter)null)
            ?? throw new InvalidOperationException("No IMvxViewPresenter is registered");

        public Task Navigate<TViewModel>(IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel =>
            Navigate(typeof(TViewModel), null, presentationBundle, null);

        public Task Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel<TParameter> =>
            Navigate(typeof(TViewModel), null, presentationBundle, vm => ((IMvxViewModel<TParameter>)vm).Prepare(param));

        public Task<TResult> Navigate<TViewModel, TResult>(IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModelResult<TResult> =>
            NavigateForResult<TResult>(typeof(TViewModel), presentationBundle, null);

        public Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel<TParameter, TResult> =>
            NavigateForResult<TResult>(typeof(TViewModel), presentationBundle, vm => ((IMvxViewModel<TParameter>)vm).Prepare(param));

        /// <summary>Closing a result view model this way gives its caller default(TResult).</summary>
        public virtual async Task<bool> Close(IMvxViewModel viewModel)
        {
            var closed = await OnMainThread(() => Presenter.Close(viewModel));
            (viewModel as MvxViewModel)?.OnClosed();
            return closed;
        }

        /// <summary>The view is closed first, then the navigating caller gets the result.</summary>
        public virtual async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result)
        {
            var completion = viewModel.CloseCompletionSource;
            viewModel.CloseCompletionSource = null;
            var closed = await Close((IMvxViewModel)viewModel);
            completion?.TrySetResult(result);
            return closed;
        }

        public virtual Task<bool> ChangePresentation(MvxPresentationHint hint) => OnMainThread(() => Presenter.ChangePresentation(hint));

        /// <summary>Runs work on the main thread: at once when called there.</summary>
        private static Task<T> OnMainThread<T>(Func<Task<T>> work) => Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(work) : work();

        /// <summary>Prepare, Prepare(param), start Initialize, Show, then await Initialize (a failure is logged); Initialize's awaits go on after Show.</summary>
        internal async Task Navigate(Type viewModelType, IDictionary<string, string> parameterValues, IMvxBundle presentationBundle, Action<IMvxViewModel> prepare)
        {
            if (Device.IsInvokeRequired)
            {
                await OnMainThread(async () =>
                {
                    await Navigate(viewModelType, parameterValues, presentationBundle, prepare);
                    return true;
                });
                return;
            }

            var request = new MvxViewModelInstanceRequest(viewModelType)
            {
                ParameterValues = new MvxBundle(parameterValues).Data,
                PresentationValues = new MvxBundle(presentationBundle?.Data).Data
            };
            var viewModel = (mLoader ?? (Mvx.TryResolve(out IMvxViewModelLoader loader) ? loader : new MvxViewModelLoader())).LoadViewModel(request, null);
            request.ViewModelInstance = viewModel;
            viewModel.Prepare();
            prepare?.Invoke(viewModel);
            Task initialize;
            var caller = SynchronizationContext.Current;
            var untilShown = new UntilShownContext(caller);
            SynchronizationContext.SetSynchronizationContext(untilShown);
            try
            {
                initialize = viewModel.Initialize() ?? Task.CompletedTask;
            }
            catch (Exception exception)
            {
                initialize = Task.FromException(exception);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(caller);
            }

            try
            {
                await Presenter.Show(request);
            }
            finally
            {
                untilShown.Release();
            }
            try
            {
                await initialize;
            }
            catch (Exception exception)
            {
                MvxLog.Error(viewModelType.Name + ".Initialize", exception);
            }
        }

        /// <summary>
        /// Navigation runs on the main thread, so what Initialize awaits goes on only after the
        /// presenter has shown the view (and the page has met its view model). This holds those
        /// continuations until Show is done, then hands them to the main thread.
        /// </summary>
        private sealed class UntilShownContext : SynchronizationContext
        {
            private readonly SynchronizationContext mNext;
            private List<(SendOrPostCallback Callback, object State)> mHeld = new List<(SendOrPostCallback, object)>();

            /// <summary>next is the main thread's context, current where navigation runs.</summary>
            public UntilShownContext(SynchronizationContext next)
            {
                mNext = next;
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                lock (this)
                {
                    if (mHeld != null)
                    {
                        mHeld.Add((callback, state));
                        return;
                    }
                }
                mNext.Post(callback, state);
            }

            public void Release()
            {
                List<(SendOrPostCallback Callback, object State)> held;
                lock (this)
                {
                    held = mHeld;
                    mHeld = null;
                }
                held.ForEach(h => mNext.Post(h.Callback, h.State));
            }
        }

        private async Task<TResult> NavigateForResult<TResult>(Type viewModelType, IMvxBundle presentationBundle, Action<IMvxViewModel> prepare)
        {
            var completion = new TaskCompletionSource<object>();
            await Navigate(viewModelType, null, presentationBundle, vm =>
            {
                ((IMvxViewModelResult<TResult>)vm).CloseCompletionSource = completion;
                prepare?.Invoke(vm);
            });
            return await completion.Task is TResult result ? result : default(TResult);
        }
    }
}
