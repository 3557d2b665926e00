// Stand-in for Android's main Looper (not served here), a plain stand-in: one main (UI) thread
// that runs the work posted to it in order. Its SynchronizationContext is current there, so an
// await begun on the main thread resumes on it. Work that throws is printed and the loop goes on.
// As on a phone, whose network is far slower than a callback, an HTTP response is handed on only
// once the main thread has finished the work it was doing when the response came.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        private readonly object mGate = new object();
        private readonly Queue<Action> mQueue = new Queue<Action>();
        private readonly Thread mThread;
        private bool mBusy;
        private int mRequestsInFlight;

        private Looper()
        {
            mThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            mThread.Start();
            DiagnosticListener.AllListeners.Subscribe(new HttpRequests(this));
        }

        public static Looper MainLooper { get; } = new Looper();

        public bool IsCurrentThread => Thread.CurrentThread == mThread;

        /// <summary>Runs action on the main thread after the work already posted.</summary>
        public void Post(Action action)
        {
            lock (mGate)
            {
                mQueue.Enqueue(action);
                Monitor.PulseAll(mGate);
            }
        }

        /// <summary>Runs action on the main thread and waits for it (at once when called there);
        /// what it throws is thrown here.</summary>
        public void Send(Action action)
        {
            if (IsCurrentThread)
            {
                action();
                return;
            }

            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception exception)
                    {
                        error = ExceptionDispatchInfo.Capture(exception);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            error?.Throw();
        }

        /// <summary>On the main thread, runs the next posted work now, as a nested loop does; false
        /// when none waits (or on another thread).</summary>
        public bool RunNext()
        {
            Action next;
            lock (mGate)
            {
                if (!IsCurrentThread || mQueue.Count == 0)
                {
                    return false;
                }

                next = mQueue.Dequeue();
            }

            Run(next);
            return true;
        }

        /// <summary>Returns once the main thread has nothing posted or running and no HTTP request is
        /// in flight; on the main thread itself, runs what is posted meanwhile.</summary>
        public void WaitUntilIdle()
        {
            while (RunNext())
            {
            }

            lock (mGate)
            {
                while (!IsCurrentThread && (mBusy || mQueue.Count > 0 || mRequestsInFlight > 0))
                {
                    Monitor.Wait(mGate);
                }
            }
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
            while (true)
            {
                Action next;
                lock (mGate)
                {
                    mBusy = false;
                    while (mQueue.Count == 0)
                    {
                        Monitor.PulseAll(mGate);
                        Monitor.Wait(mGate);
                    }

                    next = mQueue.Dequeue();
                    mBusy = true;
                }

                Run(next);
            }
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("[Android] Uncaught exception on the main thread: " + exception);
            }
        }

        private void CountRequest(int change)
        {
            lock (mGate)
            {
                mRequestsInFlight += change;
                Monitor.PulseAll(mGate);
            }
        }

        /// <summary>Follows HTTP requests through the runtime's HTTP diagnostics, and holds each
        /// response on its thread until the main thread has finished its current work.</summary>
        private sealed class HttpRequests : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            private readonly Looper mLooper;

            public HttpRequests(Looper looper)
            {
                mLooper = looper;
            }

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(this);
                }
            }

            public void OnNext(KeyValuePair<string, object> diagnostic)
            {
                if (diagnostic.Key == "System.Net.Http.Request")
                {
                    mLooper.CountRequest(1);
                }
                else if (diagnostic.Key == "System.Net.Http.Response")
                {
                    if (!mLooper.IsCurrentThread)
                    {
                        mLooper.Send(() => { });
                    }

                    mLooper.CountRequest(-1);
                }
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly Looper mLooper;

            public MainThreadContext(Looper looper)
            {
                mLooper = looper;
            }

            public override void Post(SendOrPostCallback callback, object state) => mLooper.Post(() => callback(state));

            public override void Send(SendOrPostCallback callback, object state) => mLooper.Send(() => callback(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
