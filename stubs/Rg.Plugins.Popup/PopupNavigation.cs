// Stand-in for Rg.Plugins.Popup (not served here): keeps the stack of open popups and raises
// each page's appearing/disappearing (Page.SendAppearing/SendDisappearing) as it is pushed/popped.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// A locked list serves as the stack, and PopupStack returns a copy of it. Push and Pop finish
    /// at once and ignore animate, where Rg.Plugins.Popup plays the page's animation. Appearing and
    /// disappearing are raised only after the lock is released.
    /// </summary>
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        private static readonly IPopupNavigation mInstance = new PopupStackNavigation();

        public static IPopupNavigation Instance => mInstance;

        private class PopupStackNavigation : IPopupNavigation
        {
            private readonly List<PopupPage> mStack = new List<PopupPage>();
            private readonly object mLock = new object();

            public IReadOnlyList<PopupPage> PopupStack
            {
                get
                {
                    lock (mLock)
                    {
                        return mStack.ToArray();
                    }
                }
            }

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                if (page == null)
                {
                    throw new ArgumentNullException(nameof(page));
                }
                lock (mLock)
                {
                    if (mStack.Contains(page))
                    {
                        throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                    }
                    mStack.Add(page);
                }
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                PopupPage page;
                lock (mLock)
                {
                    if (mStack.Count == 0)
                    {
                        throw new IndexOutOfRangeException("No Page in PopupStack");
                    }
                    page = mStack[mStack.Count - 1];
                    mStack.RemoveAt(mStack.Count - 1);
                }
                page.SendDisappearing();
                return Task.CompletedTask;
            }
        }
    }
}
