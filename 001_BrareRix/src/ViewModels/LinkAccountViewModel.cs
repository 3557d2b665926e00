/*
 * Fetches the Yodlee Fastlink page as HTML each time the view appears and hands it to the attached
 * view for display. A loading indicator surrounds the fetch. Offline errors show their own
 * message, and other failures are reported to crash tracking behind a generic alert. The
 * constructor registers this view model with the repository. Initialize captures the dashboard's
 * view model when the dashboard is the visible page.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using BrareRix.ViewModels.Base;
using BrareRix.Services;
using BrareRix.Repositories;
using BrareRix.Pages;
using BrareRix.Helper;
using BrareRix.CommandResults.Yodlee;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;

namespace BrareRix.ViewModels
{
    public class LinkAccountViewModel : BaseViewModel
    {

        readonly IYodleeRepository ServiceRepository;

        public DashBoardViewModel DashBoardViewModel { get; set; }

        public ILinkAccountView View { get; set; }

        public LinkAccountViewModel(IMvxNavigationService navigationService, IDialogService dialogService, 
                                    IYodleeRepository serviceRepository) : base(navigationService, dialogService)
        {
            ServiceRepository = serviceRepository;
            // Gives the repository a back reference to this view model.
            ServiceRepository.ViewModelAction = this;
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override Task Initialize()
        {
            // DashBoardViewModel stays null unless the main page is a NavigationPage whose top
            // page is DashBoardPage.
            if (Xamarin.Forms.Application.Current.MainPage is NavigationPage currentPage)
            {
                if (currentPage.CurrentPage is DashBoardPage)
                {
                    DashBoardViewModel = (currentPage.CurrentPage as DashBoardPage)?.ViewModel;
                }
            }
            return base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Runs on every appearance, so returning to the view fetches the page again.
            Load();
        }

        async void Load()
        {
            ShowLoading();

            try
            {
                YodleeFastlinkResponse response = await ServiceRepository.GetYodleeFastlink(AppSettings.Locale);
                
                // A response without HTML counts as a failure. Its errors become the exception
                // message, which the general catch reports before showing a generic alert.
                if (string.IsNullOrEmpty(response.FastLinkPageAsHtml))
                {
                    throw new Exception(response.Errors.ReturnAsString());
                }

                AppManager.Instance.TrackEvent("Fastlink");
                // If no view is attached, the HTML is dropped, but the event has already been
                // tracked.
                View?.LoadHtml(response.FastLinkPageAsHtml);
            }
            catch (NoInternetException ex)
            {
                // The offline case shows its own message and is not sent to crash tracking.
                await DisplayAlert("", ex.Message, "Close");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("", "Could not process your request at the moment", "Close");
            }
            finally
            {
                HideLoading();
            }
        }
    }
}
