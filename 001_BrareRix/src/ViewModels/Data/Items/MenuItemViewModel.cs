/*
 * Menu entry whose tap is forwarded to one of the dashboard's commands, chosen by the
 * TargetViewModel string. Outside a DashBoardViewModel parent it does nothing.
 */
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using BrareRix.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BrareRix.ViewModels.Data.Items
{
    public class MenuItemViewModel : MvxViewModel
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        public string TargetViewModel { get; set; }
        public MvxViewModel ParentViewModel { get; set; }

        public IMvxAsyncCommand ShowDetailCommand
        {
            get { return new MvxAsyncCommand(ShowDetails); }
        }

        /// <summary>
        /// Each read of ShowDetailCommand builds a new command around this method.
        /// </summary>
        private async Task ShowDetails()
        {
            if (ParentViewModel is DashBoardViewModel viewModel)
            {
                // Matching is exact and case-sensitive. A null or unlisted TargetViewModel falls
                // to default and does nothing.
                switch (TargetViewModel)
                {
                    case "ExpenseVisualisationViewModel":
                        await viewModel.GoToSpendingVisualisationCommand.ExecuteAsync();
                        break;
                    case "CashflowByCategoryViewModel":
                        await viewModel.GoToCashflowByCategoryCommand.ExecuteAsync();
                        break;
                    case "FinancialViewModel":
                        await viewModel.GoToFinancialManagementCommand.ExecuteAsync();
                        break;
                    case "Feedback":
                        // Runs through Execute and is not awaited, unlike the other branches.
                        viewModel.FeedbackCommand.Execute();
                        break;
                    case "Rate/Share":
                        await viewModel.RateUsCommand.ExecuteAsync();
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
