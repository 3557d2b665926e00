// Stand-in for MvvmCross (not served here): bundles, requests, presentation hints, the view model
// loader and MvxNotifyTask (fire-and-forget; a failure goes to onException or the log).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle(IDictionary<string, string> data = null)
        {
            Data = data == null ? new Dictionary<string, string>() : new Dictionary<string, string>(data);
        }

        public IDictionary<string, string> Data { get; }

        internal static IDictionary<string, string> FromObject(object values) =>
            values == null ? null
            : values as IDictionary<string, string> ?? (values as IMvxBundle)?.Data
            ?? values.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name, p => System.Convert.ToString(p.GetValue(values), CultureInfo.InvariantCulture));
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; set; }

        public IDictionary<string, string> ParameterValues { get; set; } = new Dictionary<string, string>();

        /// <summary>The presentation bundle's Data, never null (e.g. holds "ClearStackAndShowPage").</summary>
        public IDictionary<string, string> PresentationValues { get; set; } = new Dictionary<string, string>();
    }

    public class MvxViewModelInstanceRequest : MvxViewModelRequest
    {
        public MvxViewModelInstanceRequest(Type viewModelType)
            : base(viewModelType)
        {
        }

        public IMvxViewModel ViewModelInstance { get; set; }
    }

    /// <summary>
    /// This hint is empty here, while MvvmCross's MvxPresentationHint carries a Body bundle that is
    /// passed to the presenter along with the hint.
    /// </summary>
    public class MvxPresentationHint
    {
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState);
    }

    /// <summary>The request's instance, or one built via IoC, then Init(parameter values) and Start.</summary>
    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        /// <summary>
        /// The savedState argument is ignored in this stub, unlike MvvmCross, whose loader reloads
        /// the view model's saved state from it before calling Start.
        /// </summary>
        public virtual IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState)
        {
            var viewModel = (request as MvxViewModelInstanceRequest)?.ViewModelInstance;
            if (viewModel == null)
            {
                viewModel = (IMvxViewModel)Mvx.IocConstruct(request.ViewModelType);
                viewModel.Init(new MvxBundle(request.ParameterValues));
                viewModel.Start();
            }

            return viewModel;
        }
    }

    /// <summary>
    /// Only the wrapped Task is exposed here, unlike MvvmCross's MvxNotifyTask, which also offers
    /// status and result properties and raises property change notifications as the task completes.
    /// </summary>
    public sealed class MvxNotifyTask
    {
        private MvxNotifyTask(Task task, Action<Exception> onException)
        {
            Task = task;
            task.ContinueWith(t =>
            {
                var exception = t.Exception.GetBaseException();
                if (onException == null)
                {
                    MvxLog.Error("MvxNotifyTask", exception);
                }
                else
                {
                    onException(exception);
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        public Task Task { get; }

        public static MvxNotifyTask Create(Task task, Action<Exception> onException = null) => new MvxNotifyTask(task, onException);

        public static MvxNotifyTask Create(Func<Task> asyncAction, Action<Exception> onException = null)
        {
            Task task;
            try
            {
                task = asyncAction();
            }
            catch (Exception exception)
            {
                task = Task.FromException(exception);
            }

            return new MvxNotifyTask(task, onException);
        }
    }
}

namespace MvvmCross.Core.ViewModels.Hints
{
    public class MvxPopPresentationHint : MvxPresentationHint
    {
        public MvxPopPresentationHint(Type viewModelToPopTo, bool animated = true)
        {
            ViewModelToPopTo = viewModelToPopTo;
            Animated = animated;
        }

        public Type ViewModelToPopTo { get; }

        public bool Animated { get; }
    }
}
