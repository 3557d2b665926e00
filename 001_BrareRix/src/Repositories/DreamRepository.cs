/*
 * Wraps the dream endpoints: each remote call picks a URL from the dream base path, puts filter,
 * order or id values into the path where needed, and forwards to the inherited DoGet, DoPost,
 * DoPut or DoDelete helpers. GetSuggestedSavings computes its answer locally without any request.
 */
using Newtonsoft.Json;
using BrareRix.CommandResults;
using BrareRix.Commands;
using BrareRix.Helper;
using BrareRix.Infrastructure;
using BrareRix.ViewModels;
using System;
using System.Threading.Tasks;

namespace BrareRix.Repositories
{
	public class DreamRepository : BaseRepository, IDreamRepository
	{
		private static string BASE_DREAM_API = AppConstants.ApiBaseUrl + "/api/dream";
		private static string DREAM_COMPLETE = BASE_DREAM_API + "/complete";
		private static string DREAM_PRIORITY = BASE_DREAM_API + "/priority";
		private static string DREAM_NOTIFIED = BASE_DREAM_API + "/notified";

		public async Task<AddDreamResponse> AddNewDream(dynamic model) => await DoPost<AddDreamResponse>(BASE_DREAM_API, model);

		/// <summary>
		/// Enums are cast to int so the path carries their numbers; filter 1 and order 2 give the
		/// base path followed by /1/2.
		/// </summary>
		public async Task<DreamsResponse> GetDreams(DreamFilter filter, DreamOrder order) => await DoGet<DreamsResponse>(String.Format("{0}/{1}/{2}", BASE_DREAM_API, (int)filter, (int)order), true);

		public async Task<ApiResponse> ChangeDreamPriority(ChangeDreamPriorityCommand command) => await DoPut<ApiResponse>(DREAM_PRIORITY, command, true);

		public async Task<ApiResponse> CompleteDream(int[] ids) => await DoPut<ApiResponse>(DREAM_COMPLETE, new { Ids = ids }, true);

		public async Task<ApiResponse> DeleteDream(long dreamId) => await DoDelete<ApiResponse>(String.Format("{0}/{1}", BASE_DREAM_API, dreamId), null, true);

		public async Task<GetSuggestedSavingsResponse> GetSuggestedSavings(GetSuggestedSavingsCommand command)
		{
			var dreamValue = command.DreamValue;
			// The remaining time runs from now in UTC to the target date, so a past target gives a
			// negative span.
			TimeSpan timeSpan = command.DreamTargetDate.Subtract(DateTime.UtcNow);

			// With 45 days left and a frequency of 15 days, periods is 3.
			var periods = timeSpan.Days / command.Frequency.GetDays();

			// When periods is zero or negative, the whole value is suggested at once; otherwise
			// 1000 over 3 periods gives 333.33 after rounding.
			decimal suggestedSaving = periods > 0 ? (dreamValue / periods) : dreamValue;

			return new GetSuggestedSavingsResponse
			{
				IsSuccess = true,
				Frequency = command.Frequency,
				SuggestedSavingValue = Math.Round(suggestedSaving, 2, MidpointRounding.AwayFromZero)
			};
		}

		public async Task<ApiResponse> UpdateDream(dynamic model) => await DoPut<ApiResponse>(BASE_DREAM_API, model);

		public async Task<ApiResponse> MarkDreamNotified(MarkDreamsNotifiedCommand command) => await DoPut<ApiResponse>(DREAM_NOTIFIED, command, true);
	}
}
