// Stand-in for MvvmCross (not served here): default Forms page presenter: shows the page whose generic
// base names the view model by its attribute, closes/pops pages, calls ViewDestroy on removed ones.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.ViewModels.Hints;
using MvvmCross.Forms.Platform;
using MvvmCross.Forms.Views;
using MvvmCross.Forms.Views.Attributes;
using Xamarin.Forms;

namespace MvvmCross.Forms.Presenter.Core
{
    public class MvxFormsPagePresenter : IMvxFormsPagePresenter
    {
        private readonly List<Assembly> mViewAssemblies;
        private readonly ConditionalWeakTable<IMvxViewModel, object> mDestroyed = new ConditionalWeakTable<IMvxViewModel, object>();

        /// <summary>Pages are looked for in viewAssemblies, the app's and the view model's assembly.</summary>
        public MvxFormsPagePresenter(MvxFormsApplication formsApplication, IEnumerable<Assembly> viewAssemblies = null)
        {
            FormsApplication = formsApplication;
            mViewAssemblies = (viewAssemblies ?? new Assembly[0]).Append(formsApplication.GetType().Assembly).ToList();
            formsApplication.ModalPopped += (sender, e) => DestroyViewModels(e.Modal);
        }

        public MvxFormsApplication FormsApplication { get; }

        private INavigation Navigation => FormsApplication.MainPage?.Navigation;

        private IReadOnlyList<Page> Modals => Navigation?.ModalStack ?? new Page[0];

        public virtual Task Show(MvxViewModelRequest request) => ShowPage(request, false);

        public virtual async Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            var pop = hint as MvxPopPresentationHint;
            bool Match(Page page) => (page as IMvxFormsView)?.ViewModel?.GetType() == pop.ViewModelToPopTo;
            while (pop != null && Modals.Count > 0 && !Pages(Modals.Last()).Any(Match))
            {
                DestroyViewModels(await Navigation.PopModalAsync(pop.Animated));
            }

            return pop != null && await Reveal(Modals.LastOrDefault() ?? FormsApplication.MainPage, Match, pop.Animated);
        }

        /// <summary>Pops the modal or page whose ViewModel is viewModel; a navigation root is not closed.</summary>
        public virtual async Task<bool> Close(IMvxViewModel viewModel)
        {
            bool Match(Page page) => page != null && (page as IMvxFormsView)?.ViewModel == viewModel;
            var modal = Modals.LastOrDefault(m => Match(m) || Match((m as NavigationPage)?.RootPage));
            while (modal != null && Modals.Contains(modal))
            {
                DestroyViewModels(await Navigation.PopModalAsync(true));
            }

            var holder = Pages(FormsApplication.MainPage).Concat(Modals.SelectMany(Pages)).OfType<NavigationPage>()
                .LastOrDefault(n => n.Navigation.NavigationStack.Skip(1).Any(Match));
            var page = holder?.Navigation.NavigationStack.First(Match);
            if (page != null && page == holder.CurrentPage)
            {
                await holder.PopAsync(true);
            }
            else if (page != null)
            {
                holder.Navigation.RemovePage(page);
            }

            DestroyViewModels(page);
            return modal != null || page != null;
        }

        /// <summary>Shows the request's view model; with clearStack, modals go and a content page becomes MainPage.
        /// A Detail page is pushed onto the Detail's NavigationPage, or becomes a new Detail when there
        /// is none or with clearStack.</summary>
        protected virtual async Task ShowPage(MvxViewModelRequest request, bool clearStack)
        {
            // The next line builds a new MvxViewModelLoader on the spot and passes no saved state,
            // unlike MvvmCross, which resolves IMvxViewModelLoader from the container, so a
            // registered custom loader is not used here.
            var page = CreatePage(request.ViewModelType);
            ((IMvxFormsView)page).ViewModel = new MvxViewModelLoader().LoadViewModel(request, null);
            var attribute = page.GetType().GetCustomAttribute<MvxBasePresentationAttribute>(true) ?? new MvxContentPagePresentationAttribute();
            var position = (attribute as MvxMasterDetailPagePresentationAttribute)?.Position;
            Page Wrapped() => attribute.WrapInNavigationPage ? CreateNavigationPage(page) : page;
            while ((clearStack || position == MasterDetailPosition.Root) && Modals.Count > 0)
            {
                DestroyViewModels(await Navigation.PopModalAsync(false));
            }

            var host = Pages(FormsApplication.MainPage).OfType<MasterDetailPage>().LastOrDefault();
            var top = clearStack ? null : GetTopNavigation();
            if (FormsApplication.MainPage == null || position == MasterDetailPosition.Root)
            {
                if (page is MasterDetailPage root)
                {
                    root.Master = root.Master ?? new ContentPage { Title = "Menu" };
                    root.Detail = root.Detail ?? new ContentPage();
                }

                SetMainPage(Wrapped());
            }
            else if (attribute is MvxModalPresentationAttribute)
            {
                await Navigation.PushModalAsync(Wrapped(), attribute.Animated);
            }
            else if (position != null && host != null)
            {
                await Reveal(FormsApplication.MainPage, p => p == host, false);
                var old = position == MasterDetailPosition.Master ? host.Master : host.Detail;
                if (position == MasterDetailPosition.Master)
                {
                    page.Title = string.IsNullOrEmpty(page.Title) ? "Menu" : page.Title;
                    host.Master = page;
                }
                else if (!clearStack && host.Detail is NavigationPage detail)
                {
                    await detail.PushAsync(page, attribute.Animated);
                    old = null;
                }
                else
                {
                    host.Detail = Wrapped();
                }

                DestroyViewModels(old);
            }
            else if (top != null)
            {
                await top.PushAsync(page, attribute.Animated);
            }
            else if (!clearStack && Modals.Count > 0)
            {
                await Navigation.PushModalAsync(CreateNavigationPage(page), attribute.Animated);
            }
            else
            {
                SetMainPage(Wrapped());
            }
        }

        /// <summary>New page (no view model yet) whose MvxContentPage/MvxMasterDetailPage base names the type.</summary>
        protected virtual Page CreatePage(Type viewModelType)
        {
            bool Names(Type type) => type != null && (type.IsGenericType && type.GetGenericArguments()[0] == viewModelType
                && (type.GetGenericTypeDefinition() == typeof(MvxContentPage<>) || type.GetGenericTypeDefinition() == typeof(MvxMasterDetailPage<>))
                || Names(type.BaseType));
            // Pages are found here by scanning the assemblies for a non-abstract type with a
            // generic MvxContentPage or MvxMasterDetailPage base that names the view model, unlike
            // MvvmCross, which looks the view type up in the view model to view mappings it
            // registered at setup.
            var pageType = mViewAssemblies.Append(viewModelType.Assembly).Distinct().SelectMany(LoadableTypes).FirstOrDefault(t => !t.IsAbstract && Names(t))
                ?? throw new InvalidOperationException("No page found for " + viewModelType.FullName);
            return (Page)Activator.CreateInstance(pageType);
        }

        /// <summary>A NavigationPage whose popped pages get ViewDestroy.</summary>
        protected NavigationPage CreateNavigationPage(Page root)
        {
            var navigationPage = new NavigationPage(root);
            navigationPage.Popped += (sender, e) => DestroyViewModels(e.Page);
            navigationPage.PoppedToRoot += (sender, e) => ((PoppedToRootEventArgs)e).PoppedPages.ToList().ForEach(DestroyViewModels);
            return navigationPage;
        }

        /// <summary>The NavigationPage that content pages go on: the top modal's or MainPage's, else the
        /// master-detail root's Detail.</summary>
        protected virtual NavigationPage GetTopNavigation()
        {
            var page = Modals.LastOrDefault() ?? FormsApplication.MainPage;
            return page as NavigationPage ?? (page as MasterDetailPage)?.Detail as NavigationPage;
        }

        protected void SetMainPage(Page page)
        {
            var old = FormsApplication.MainPage;
            FormsApplication.MainPage = page;
            DestroyViewModels(old == page ? null : old);
        }

        protected void DestroyViewModels(Page page)
        {
            foreach (var viewModel in Pages(page).Select(p => (p as IMvxFormsView)?.ViewModel).Where(vm => vm != null).ToList())
            {
                if (!mDestroyed.TryGetValue(viewModel, out _))
                {
                    mDestroyed.Add(viewModel, null);
                    viewModel.ViewDestroy(true);
                }
            }
        }

        protected static IEnumerable<Page> Pages(Page page)
        {
            var children = page is NavigationPage navigationPage ? navigationPage.Navigation.NavigationStack.ToList()
                : page is MasterDetailPage masterDetail ? new List<Page> { masterDetail.Master, masterDetail.Detail } : new List<Page>();
            return page == null ? new Page[0] : children.SelectMany(Pages).Prepend(page);
        }

        /// <summary>Pops until a page matching match is on screen; false if page holds none.</summary>
        private async Task<bool> Reveal(Page page, Func<Page, bool> match, bool animated)
        {
            if (page is MasterDetailPage masterDetail && !match(page))
            {
                return await Reveal(masterDetail.Detail, match, animated) || Pages(masterDetail.Master).Any(match);
            }

            var navigationPage = page as NavigationPage;
            var holder = navigationPage?.Navigation.NavigationStack.LastOrDefault(p => Pages(p).Any(match));
            while (holder != null && navigationPage.CurrentPage != holder && !match(page))
            {
                DestroyViewModels(await navigationPage.PopAsync(animated));
            }

            return page != null && (match(page) || (holder != null && await Reveal(holder, match, animated)));
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(t => t != null);
            }
        }
    }
}
