/*
 * Detail-page view model. During Initialize it takes the DashBoardViewModel from a DashBoardPage
 * that is the current page of the app's root NavigationPage. Its single command opens the
 * add-new-dream screen, pushing on Android and clearing the stack on other platforms.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using BrareRix.Pages;
using BrareRix.Services;
using BrareRix.ViewModels.Base;
using Xamarin.Forms;

namespace BrareRix.ViewModels
{
	public class DashboardDetailViewModel : BaseViewModel
	{
		public DashBoardViewModel DashBoardViewModel { get; set; }

		public DashboardDetailViewModel(IMvxNavigationService navigationService, IDialogService dialogService) : base(navigationService, dialogService)
		{
		}

		public override void Prepare()
		{
			base.Prepare();
		}

		public override async Task Initialize()
		{
			// If the root page is not a NavigationPage, or its current page is not a
			// DashBoardPage, DashBoardViewModel stays as it was. base.Initialize runs in either
			// case.
			if (Xamarin.Forms.Application.Current.MainPage is NavigationPage navigationPage &&
				navigationPage.CurrentPage is DashBoardPage dashBoardPage)
			{
				DashBoardViewModel = dashBoardPage.ViewModel;
			}

			await base.Initialize();
		}

		public IMvxAsyncCommand AddNewDreamCommand
		{
			get
			{
				return new MvxAsyncCommand(AddNewDream);
			}
		}
		private async Task AddNewDream()
		{
			if (Device.RuntimePlatform == Device.Android)
			{
				await NavigationService.Navigate<AddNewDreamViewModel>();
			}
			else
			{
				await ClearStackAndNavigateToPage<AddNewDreamViewModel>();
			}
		}
	}
}
