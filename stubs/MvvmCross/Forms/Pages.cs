// Stand-in for MvvmCross (not served here): Forms app base, view model pages (ViewModel sets the
// BindingContext; Appearing/Disappearing drive the lifecycle), presentation attributes, presenter contracts.
using System;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Forms.Platform;
using Xamarin.Forms;

namespace MvvmCross.Forms.Platform
{
    public class MvxFormsApplication : Application
    {
    }
}

namespace MvvmCross.Forms.Views
{
    public interface IMvxFormsView
    {
        IMvxViewModel ViewModel { get; set; }
    }

    public interface IMvxFormsPagePresenter : IMvxViewPresenter
    {
        MvxFormsApplication FormsApplication { get; }
    }

    public interface IMvxFormsViewPresenter : IMvxViewPresenter
    {
        MvxFormsApplication FormsApplication { get; }
        IMvxFormsPagePresenter FormsPagePresenter { get; set; }
    }

    /// <summary>What both page bases do: ViewModel sets the BindingContext; Appearing/Disappearing drive its lifecycle.</summary>
    internal sealed class MvxPageLifecycle
    {
        public IMvxViewModel ViewModel { get; private set; }

        public void SetViewModel(Page page, IMvxViewModel viewModel, Action onViewModelSet)
        {
            ViewModel = viewModel;
            page.BindingContext = viewModel;
            viewModel?.ViewCreated();
            onViewModelSet();
        }

        public void Appearing(Action baseAppearing)
        {
            ViewModel?.ViewAppearing();
            baseAppearing();
            ViewModel?.ViewAppeared();
        }

        public void Disappearing(Action baseDisappearing)
        {
            ViewModel?.ViewDisappearing();
            baseDisappearing();
            ViewModel?.ViewDisappeared();
        }
    }

    public class MvxContentPage : ContentPage, IMvxFormsView
    {
        private readonly MvxPageLifecycle mLifecycle = new MvxPageLifecycle();

        public IMvxViewModel ViewModel
        {
            get => mLifecycle.ViewModel;
            set => mLifecycle.SetViewModel(this, value, OnViewModelSet);
        }

        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnAppearing() => mLifecycle.Appearing(base.OnAppearing);

        protected override void OnDisappearing() => mLifecycle.Disappearing(base.OnDisappearing);
    }

    public class MvxContentPage<TViewModel> : MvxContentPage where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    public class MvxMasterDetailPage : MasterDetailPage, IMvxFormsView
    {
        private readonly MvxPageLifecycle mLifecycle = new MvxPageLifecycle();

        public IMvxViewModel ViewModel
        {
            get => mLifecycle.ViewModel;
            set => mLifecycle.SetViewModel(this, value, OnViewModelSet);
        }

        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnAppearing() => mLifecycle.Appearing(base.OnAppearing);

        protected override void OnDisappearing() => mLifecycle.Disappearing(base.OnDisappearing);
    }

    public class MvxMasterDetailPage<TViewModel> : MvxMasterDetailPage where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

namespace MvvmCross.Forms.Views.Attributes
{
    public enum MasterDetailPosition
    {
        Root,
        Master,
        Detail
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public abstract class MvxBasePresentationAttribute : Attribute
    {
        public bool Animated { get; set; } = true;

        /// <summary>A new root, modal, master-detail root or detail goes inside a NavigationPage.</summary>
        public bool WrapInNavigationPage { get; set; } = true;
    }

    public class MvxContentPagePresentationAttribute : MvxBasePresentationAttribute
    {
    }

    public class MvxModalPresentationAttribute : MvxBasePresentationAttribute
    {
    }

    public class MvxMasterDetailPagePresentationAttribute : MvxBasePresentationAttribute
    {
        public MvxMasterDetailPagePresentationAttribute(MasterDetailPosition position = MasterDetailPosition.Detail)
        {
            Position = position;
        }

        public MasterDetailPosition Position { get; }
    }
}
