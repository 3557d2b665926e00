// Stand-in for MvvmCross (not served here): commands. An async command won't start while running;
// run from a binding (Execute), its failure is logged, not thrown.
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxCommand : ICommand
    {
        void Execute();
        bool CanExecute();
        void RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Unlike the MvvmCross interface, this one offers no Cancel.
    /// </summary>
    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        public bool CanExecute() => CanExecute(null);

        public abstract bool CanExecute(object parameter);

        public void Execute() => Execute(null);

        public abstract void Execute(object parameter);

        protected static T Convert<T>(object parameter)
        {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return parameter == null ? default(T) : parameter is T typed ? typed
                : (T)(type.IsEnum ? Enum.Parse(type, parameter.ToString(), true) : System.Convert.ChangeType(parameter, type, CultureInfo.InvariantCulture));
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action mExecute;
        private readonly Func<bool> mCanExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            mExecute = execute;
            mCanExecute = canExecute;
        }

        public override bool CanExecute(object parameter) => mCanExecute?.Invoke() ?? true;

        public override void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                mExecute();
            }
        }
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand
    {
        private readonly Action<T> mExecute;
        private readonly Func<T, bool> mCanExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            mExecute = execute;
            mCanExecute = canExecute;
        }

        public override bool CanExecute(object parameter) => mCanExecute?.Invoke(Convert<T>(parameter)) ?? true;

        public override void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                mExecute(Convert<T>(parameter));
            }
        }
    }

    public class MvxAsyncCommand : MvxAsyncCommand<object>
    {
        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
            : base(p => execute(), canExecute == null ? (Func<object, bool>)null : p => canExecute())
        {
        }
    }

    public class MvxAsyncCommand<T> : MvxCommandBase, IMvxAsyncCommand
    {
        private readonly Func<T, Task> mExecute;
        private readonly Func<T, bool> mCanExecute;
        private bool mRunning;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
        {
            mExecute = execute;
            mCanExecute = canExecute;
        }

        /// <summary>
        /// This is false while a run is under way, as in MvvmCross by default, but this stub's
        /// constructor has no argument that allows concurrent runs.
        /// </summary>
        public override bool CanExecute(object parameter) => !mRunning && (mCanExecute?.Invoke(Convert<T>(parameter)) ?? true);

        public async Task ExecuteAsync(object parameter = null)
        {
            if (!CanExecute(parameter))
            {
                return;
            }

            mRunning = true;
            RaiseCanExecuteChanged();
            try
            {
                await mExecute(Convert<T>(parameter));
            }
            finally
            {
                mRunning = false;
                RaiseCanExecuteChanged();
            }
        }

        public override async void Execute(object parameter)
        {
            try
            {
                await ExecuteAsync(parameter);
            }
            catch (Exception exception)
            {
                MvxLog.Error("command", exception);
            }
        }
    }
}
