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

    public class MvxContentPage : ContentPage, IMvxFormsView
    {
        private IMvxViewModel mViewModel;

        public IMvxViewModel ViewModel
        {
            get => mViewModel;
            set
            {
                mViewModel = value;
                BindingContext = value;
                value?.ViewCreated();
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnAppearing()
        {
            ViewModel?.ViewAppearing();
            base.OnAppearing();
            ViewModel?.ViewAppeared();
        }

        protected override void OnDisappearing()
        {
            ViewModel?.ViewDisappearing();
            base.OnDisappearing();
            ViewModel?.ViewDisappeared();
        }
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
        private IMvxViewModel mViewModel;

        public IMvxViewModel ViewModel
        {
            get => mViewModel;
            set
            {
                mViewModel = value;
                BindingContext = value;
                value?.ViewCreated();
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnAppearing()
        {
            ViewModel?.ViewAppearing();
            base.OnAppearing();
            ViewModel?.ViewAppeared();
        }

        protected override void OnDisappearing()
        {
            ViewModel?.ViewDisappearing();
            base.OnDisappearing();
            ViewModel?.ViewDisappeared();
        }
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
