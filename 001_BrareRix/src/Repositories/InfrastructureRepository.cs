/*
 * Fetches the current app version from the API's infrastructure endpoint by building a URL from
 * the shared base address and passing it to the inherited GET helper, which returns the typed
 * response.
 */
using System;
using System.Threading.Tasks;
using BrareRix.CommandResults;
using BrareRix.Helper;
using BrareRix.Infrastructure;

namespace BrareRix.Repositories
{
    public class InfrastructureRepository : BaseRepository, IInfrastructureRepository
    {
        private static string BASE_INFRASTRUCTURE_API = AppConstants.ApiBaseUrl + "/api/infrastructure";
        private static string GET_CURRENT_APP_VERSION = BASE_INFRASTRUCTURE_API + "/version";

        /// <summary>
        /// Gets the current app version.
        /// </summary>
        /// <returns>The current app version.</returns>
        public async Task<GetCurrentAppVersionResponse> GetCurrentAppVersion(RealityInfrastructureType type)
        {
            // The enum is cast to int, so the path ends in its number rather than its name; a
            // member with value 2 gives .../api/infrastructure/version/2.
            return await DoGet<GetCurrentAppVersionResponse>(string.Format("{0}/{1}", GET_CURRENT_APP_VERSION, (int)type), true);
        }
    }
}
