// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity (not served here), a plain
// stand-in: LoadApplication makes the app Application.Current; the activity's lifecycle sends the
// app's start, sleep and resume; while the activity has been resumed, the pages on screen get
// Appearing and the ones that leave it Disappearing, as renderers would. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        private Xamarin.Forms.Application mApplication;
        private PageScreen mScreen;
        private bool mStarted;
        private bool mResumed;
        private bool mPaused;
        private bool mApplicationStarted;

        /// <summary>The app's OnStart runs at the activity's first start (now, if that has passed).</summary>
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            mApplication = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);
            mScreen?.Dispose();
            mScreen = new PageScreen(application);
            StartApplication();
            if (mResumed)
            {
                mScreen.Show();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            mStarted = true;
            StartApplication();
        }

        protected override void OnResume()
        {
            base.OnResume();
            mResumed = true;
            if (mPaused)
            {
                mPaused = false;
                mApplication?.SendResume();
            }

            mScreen?.Show();
        }

        protected override void OnPause()
        {
            mResumed = false;
            mPaused = true;
            // Sleep is sent on every pause here; Xamarin.Forms sends it only when a pause is
            // followed by a stop, and sends resume after a restart, so a pause with no stop gives
            // sleep and resume here but nothing there.
            mApplication?.SendSleep();
            base.OnPause();
        }

        protected override void OnStop()
        {
            mStarted = false;
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            mScreen?.Dispose();
            base.OnDestroy();
        }

        private void StartApplication()
        {
            if (mStarted && !mApplicationStarted && mApplication != null)
            {
                mApplicationStarted = true;
                mApplication.SendStart();
            }
        }
    }

    /// <summary>The pages on screen: the top modal, else MainPage, with the current page of each
    /// navigation or tabbed page and the flyout and detail of each flyout (master-detail) page.</summary>
    internal sealed class PageScreen : IDisposable
    {
        private static readonly string[] mScreenProperties = { "MainPage", "CurrentPage", "Detail", "Flyout", "Master" };
        private readonly object mGate = new object();
        private readonly Xamarin.Forms.Application mApplication;
        private List<Page> mVisible = new List<Page>();
        private bool mShown;
        private bool mUpdating;
        private bool mDirty;
        private bool mDisposed;

        public PageScreen(Xamarin.Forms.Application application)
        {
            mApplication = application;
            application.PropertyChanged += OnPropertyChanged;
            application.ModalPushed += OnModalChanged;
            application.ModalPopped += OnModalChanged;
        }

        public void Show()
        {
            lock (mGate)
            {
                mShown = true;
            }

            Update();
        }

        public void Dispose()
        {
            lock (mGate)
            {
                mDisposed = true;
            }

            mApplication.PropertyChanged -= OnPropertyChanged;
            mApplication.ModalPushed -= OnModalChanged;
            mApplication.ModalPopped -= OnModalChanged;
            mVisible.ForEach(p => p.PropertyChanged -= OnPropertyChanged);
        }

        private static IEnumerable<Page> OnScreen(Page page)
        {
            var inner = page is FlyoutPage flyout ? OnScreen(flyout.Flyout).Concat(OnScreen(flyout.Detail))
                : page is IPageContainer<Page> container ? OnScreen(container.CurrentPage)
                : Enumerable.Empty<Page>();
            return page == null ? Enumerable.Empty<Page>() : inner.Prepend(page);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (mScreenProperties.Contains(e.PropertyName))
            {
                Update();
            }
        }

        private void OnModalChanged(object sender, EventArgs e) => Update();

        /// <summary>One thread updates at a time; a change seen meanwhile makes it look again.</summary>
        private void Update()
        {
            lock (mGate)
            {
                if (mUpdating)
                {
                    mDirty = true;
                    return;
                }

                if (!mShown || mDisposed)
                {
                    return;
                }

                mUpdating = true;
            }

            try
            {
                do
                {
                    var main = mApplication.MainPage;
                    var visible = OnScreen(main?.Navigation.ModalStack.LastOrDefault() ?? main).Distinct().ToList();
                    var gone = mVisible.Where(p => !visible.Contains(p)).Reverse().ToList();
                    var added = visible.Where(p => !mVisible.Contains(p)).ToList();
                    mVisible = visible;
                    gone.ForEach(p => p.PropertyChanged -= OnPropertyChanged);
                    added.ForEach(p => p.PropertyChanged += OnPropertyChanged);
                    gone.ForEach(p => p.SendDisappearing());
                    foreach (var page in added)
                    {
                        page.IsPlatformEnabled = true;
                        page.SendAppearing();
                    }
                }
                while (Again());
            }
            catch
            {
                lock (mGate)
                {
                    mUpdating = false;
                }

                throw;
            }
        }

        private bool Again()
        {
            lock (mGate)
            {
                var again = mDirty && !mDisposed;
                mDirty = false;
                mUpdating = again;
                return again;
            }
        }
    }
}
