/*
 * Reads and updates the signed-in user's profile at /api/profile: GET for the read and PUT with
 * the caller's model for the update, both authorized with the stored bearer token.
 */
using System.Threading.Tasks;
using Flurl;
using BrareRix.CommandResults;
using BrareRix.Helper;
using BrareRix.Infrastructure;

namespace BrareRix.Repositories
{
    public class ProfileRepository : BaseRepository, IProfileRepository
    {
        static string BASE_PROFILE_API = AppConstants.ApiBaseUrl + $"/api/profile";

        public async Task<UserResponse> GetCurrentProfile()
        {
            return await DoGet<UserResponse>(BASE_PROFILE_API);
        }

        public async Task<ApiResponse> UpdateProfile(object model)
        {
            return await DoPut<ApiResponse>(BASE_PROFILE_API, model);
        }
    }
}
