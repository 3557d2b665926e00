// Stand-in for MvvmCross (not served here): trace and log types, and an internal logger for errors
// that are not thrown (written to the console, the log provider the app picks).
using System;
using System.Threading.Tasks;

namespace MvvmCross.Platform.Platform
{
    public enum MvxTraceLevel
    {
        Diagnostic,
        Warning,
        Error
    }

    public interface IMvxTrace
    {
        void Trace(MvxTraceLevel level, string tag, Func<string> message);
        void Trace(MvxTraceLevel level, string tag, string message);
        void Trace(MvxTraceLevel level, string tag, string message, params object[] args);
    }
}

namespace MvvmCross.Platform.Logging
{
    public enum MvxLogProviderType
    {
        None,
        Console
    }
}

namespace MvvmCross.Platform
{
    internal static class MvxLog
    {
        public static void Error(string context, Exception exception) => Console.Error.WriteLine("[MvvmCross] " + context + ": " + exception);

        public static bool Observe(Task task, string context)
        {
            task.ContinueWith(t => Error(context, t.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
            return true;
        }
    }
}
