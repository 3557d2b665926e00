/*
 * Base class for repositories that call the app's HTTP API through Flurl. Each Do* helper does the
 * same steps: it checks connectivity, appends the configured api-version query parameter, and
 * optionally adds the stored OAuth bearer token. It then sends the request with a 120-second
 * timeout and deserializes the JSON reply into an ApiResponse subtype. HTTP and other failures are
 * turned into a failed T rather than thrown; the no-connection case is the exception and is always
 * rethrown to the caller. A result whose ResponseStatusCode is 401 triggers
 * ViewModelAction.BackToPin. RefreshToken uses the url-encoded helper to trade the stored refresh
 * token for a new token pair.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using BrareRix.CommandResults;
using BrareRix.Helper;
using BrareRix.Infrastructure;
using BrareRix.ViewModels.Base;
using Xamarin.Forms;

namespace BrareRix.Repositories
{
    /// <summary>
    /// Subclasses pass a full url under AppConstants.ApiBaseUrl. The Do* helpers append
    /// "?api-version=..." with a literal question mark, so urls given to them must not already
    /// carry a query string.
    /// </summary>
    public class BaseRepository
    {
        /// <summary>
        /// Token endpoint, built once per instance from the base url; only RefreshToken uses it.
        /// </summary>
        private string GET_TOKEN_API = AppConstants.ApiBaseUrl + "/token";
        /// <summary>
        /// Read from configuration when the repository is constructed, so a later change to
        /// AppConfiguration's ApiVersion does not reach an existing instance.
        /// </summary>
        private string ApiVersion = AppConfiguration.Instance.ApiVersion;

        /// <summary>
        /// Receives the 401 callback; when it is null, a 401 result is still returned to the caller
        /// but no navigation happens.
        /// </summary>
        public IViewModelAction ViewModelAction { get; set; }

        /// <summary>
        /// Returns true only when the server hands back both an access and a refresh token, and
        /// only then overwrites the stored pair; otherwise the old tokens stay in AppSettings.
        /// </summary>
        public async Task<bool> RefreshToken()
        {
            // The user name is passed as the email argument, but DoPostUrlEncoded puts only the
            // refresh token, grant type and platform client id in the form body. A 401 here also
            // triggers BackToPin inside the helper.
            var results = await DoPostUrlEncoded<RefreshTokenResponse>(GET_TOKEN_API,
                                                                       AppSettings.GetUserInfo().UserName,
                                                                       AppSettings.RefreshToken);
            // The single | evaluates both checks, but the outcome matches ||: either empty token
            // rejects the response.
            if (string.IsNullOrEmpty(results.access_token) | string.IsNullOrEmpty(results.refresh_token))
                return false;

            // Written only after both values are known to be non-empty, so a half-filled response
            // never replaces one token without the other.
            AppSettings.AccessToken = results.access_token;
            AppSettings.RefreshToken = results.refresh_token;

            return true;
        }

        /// <summary>
        /// Unlike the Do* helpers, this sends no api-version, token or client id, and lets Flurl
        /// exceptions reach the caller instead of wrapping them; T may be any class.
        /// </summary>
        protected async Task<T> Get<T>(string url) where T : class
        {
            if (!AppSettings.IsConnected)
                throw new NoInternetException(AppConstants.NoInternetMessage);

            // WithTimeout(int) is in seconds, so the request gives up after two minutes.
            return await url.WithTimeout(120)
                .GetJsonAsync<T>();
        }

        /// <summary>
        /// When runtime is given, it replaces the platform-derived client_id header value.
        /// Otherwise Android devices send "realityAndroid" and every other platform sends
        /// "realityiOS".
        /// </summary>
        protected async Task<T> DoPost<T>(string url, Object body, bool isAuthorized = true, string runtime=null) where T: ApiResponse, new()
        {
            // Every path through the try/catch below assigns this before the 401 check reads it.
            T returnResult = default(T);

            try
            {
                // Thrown inside the try so that the dedicated catch below rethrows it, instead of
                // the general Exception handler turning it into a 500 result.
                if (!AppSettings.IsConnected)
                    throw new NoInternetException(AppConstants.NoInternetMessage);

                // Read even for anonymous calls but attached only when isAuthorized is true.
                var accessToken = AppSettings.AccessToken;
                if (isAuthorized)
                {
                    returnResult = await (url + "?api-version=" + ApiVersion)
                        .WithHeader("client_id", runtime ?? (Device.RuntimePlatform == "Android" ? "realityAndroid" : "realityiOS"))
                        .WithOAuthBearerToken(accessToken)
                        .WithTimeout(120)
                        .PostJsonAsync(body)
                        .ReceiveJson<T>();
                }
                else
                {
                    returnResult = await (url + "?api-version=" + ApiVersion)
                        .WithHeader("client_id", runtime ?? (Device.RuntimePlatform == "Android" ? "realityAndroid" : "realityiOS"))
                        .WithTimeout(120)
                        .PostJsonAsync(body)
                        .ReceiveJson<T>();
                }
            }
            catch (FlurlHttpException ex)
            {
                // Error statuses and timeouts become a failed result. The real HTTP status is kept
                // when a response arrived; a call with no response, such as a timeout, gets 500.
                returnResult = new T
                {
                    IsSuccess = false,
                    Errors = new List<string> { ex.Message },
                    ResponseStatusCode = ex.Call.HttpStatus.HasValue ? (int) ex.Call.HttpStatus.Value : 500
                };
            }
            catch (NoInternetException ex)
            {
                // A new exception with the same message is thrown, so the caller still sees
                // NoInternetException but without the original stack trace.
                throw new NoInternetException(ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception becomes a failed result with status 500.
                returnResult = new T
                {
                    IsSuccess = false,
                    Errors = new List<string> { ex.Message },
                    ResponseStatusCode = 500
                };
            }

            // On success this reads whatever ResponseStatusCode the deserialized body set; on
            // failure it is the status mapped above. Either way, 401 calls BackToPin before the
            // result is returned.
            if (returnResult.ResponseStatusCode == 401)
            {
                ViewModelAction?.BackToPin();
            }

            return returnResult;
        }

        /// <summary>
        /// Form-encoded POST used by RefreshToken; the email parameter is not placed in the
        /// request. Error mapping and the 401 callback match DoPost.
        /// </summary>
        protected async Task<T> DoPostUrlEncoded<T>(string url, string email, string refreshToken) where T : ApiResponse, new()
        {
            T returnResult = default(T);

            try
            {
                if (!AppSettings.IsConnected)
                    throw new NoInternetException(AppConstants.NoInternetMessage);

                // No bearer token is sent here, and client_id travels as a form field rather than
                // as a header.
                returnResult = await (url + "?api-version=" + ApiVersion)
                    .WithTimeout(120)
					.PostUrlEncodedAsync(new {
						refresh_token = refreshToken,
						grant_type = "refresh_token",
                        client_id = Device.RuntimePlatform == "Android" ? "realityAndroid" : "realityiOS"
                    })
					.ReceiveJson<T>();
            }
            catch (FlurlHttpException ex)
            {
                returnResult = new T
                {
                    IsSuccess = false,
                    Errors = new List<string> { ex.Message },
                    ResponseStatusCode = ex.Call.HttpStatus.HasValue ? (int) ex.Call.HttpStatus.Value : 500
                };
            }
            catch (NoInternetException ex)
            {
                throw new NoInternetException(ex.Message);
            }
            catch (Exception ex)
            {
                returnResult = new T
                {
                    IsSuccess = false,
                    Errors = new List<string> { ex.Message },
                    ResponseStatusCode = 500
                };
            }

            if (returnResult.ResponseStatusCode == 401)
            {
                ViewModelAction?.BackToPin();
            }

            return returnResult;
        }
        /// <summary>
        /// Same flow as DoPost, but with no body and no client_id header. A 401 both calls
        /// BackToPin and returns the failed result.
        /// </summary>
        protected async Task<T> DoGet<T>(string url, bool isAuthorized = true) where T : ApiResponse, new()
        {
            T returnResult = null;

            try
            {
                if (!AppSettings.IsConnected)
                    throw new NoInternetException(AppConstants.NoInternetMessage);

                var accessToken = AppSettings.AccessToken;
                if (isAuthorized)
                {
                    returnResult = await (url + "?api-version=" + ApiVersion)
                        .WithTimeout(120)
                            .WithOAuthBearerToken(accessToken)
                        .GetJsonAsync<T>();
                }
                else
                {
                    returnResult = await (url + "?api-version=" + ApiVersion)
                        .WithTimeout(120)
                        .GetJsonAsync<T>();
                }
            }
            catch (FlurlHttpException ex)
            {
                returnResult = new T
                {
                    IsSuccess = false,
                    Errors = new List<string> { ex.Message },
                    ResponseStatusCode = ex.Call.HttpStatus.HasValue ? (int) ex.Call.HttpStatus.Value : 500
                };
            }
            catch (NoInternetException ex)
            {
                throw new NoInternetException(ex.Message);
            }
            catch (Exception ex)
            {
                returnResult = new T
                {
                    IsSuccess = false,
                    Errors = new List<string> { ex.Message },
                    ResponseStatusCode = 500
                };
            }

            if (returnResult.ResponseStatusCode == 401)
            {
                ViewModelAction?.BackToPin();
            }
            return returnResult;
        }

        /// <summary>
        /// PUT counterpart of DoPost. It adds no client_id header, and a null body is handed to
        /// PutJsonAsync as given.
        /// </summary>
        protected async Task<T> DoPut<T>(string url, Object body, bool isAuthorized = true) where T : ApiResponse, new()
        {
            T returnResult = default(T);

            try
            {
                if (!AppSettings.IsConnected)
                    throw new NoInternetException(AppConstants.NoInternetMessage);

                var accessToken = AppSettings.AccessToken;
                if (isAuthorized)
                {
                    returnResult = await (url + "?api-version=" + ApiVersion)
                        .WithTimeout(120)
                        .WithOAuthBearerToken(accessToken)
                        .PutJsonAsync(body)
                        .ReceiveJson<T>();
                }
                else
                {
                    returnResult = await (url + "?api-version=" + ApiVersion)
                        .WithTimeout(120)
                        .PutJsonAsync(body)
                        .ReceiveJson<T>();
                }
            }
            catch (FlurlHttpException ex)
            {
                returnResult = new T
                {
                    IsSuccess = false,
                    Errors = new List<string> { ex.Message },
                    ResponseStatusCode = ex.Call.HttpStatus.HasValue ? (int) ex.Call.HttpStatus.Value : 500
                };
            }
            catch (NoInternetException ex)
            {
                throw new NoInternetException(ex.Message);
            }
            catch (Exception ex)
            {
                returnResult = new T
                {
                    IsSuccess = false,
                    Errors = new List<string> { ex.Message },
                    ResponseStatusCode = 500
                };
            }

            if (returnResult.ResponseStatusCode == 401)
            {
                ViewModelAction?.BackToPin();
            }

            return returnResult;
        }

        /// <summary>
        /// DELETE with an optional JSON body; error mapping and the 401 callback match DoPost.
        /// </summary>
        protected async Task<T> DoDelete<T>(string url, Object body = null, bool isAuthorized = true) where T : ApiResponse, new()
        {
            T returnResult = default(T);

            try
            {
                if (!AppSettings.IsConnected)
                    throw new NoInternetException(AppConstants.NoInternetMessage);

                var accessToken = AppSettings.AccessToken;
                if (isAuthorized)
                {
                    // With no body a plain DELETE is sent; otherwise SendJsonAsync with
                    // HttpMethod.Delete is used, because DeleteAsync carries no content.
                    if (body == null)
                        returnResult = await (url + "?api-version=" + ApiVersion)
                            .WithOAuthBearerToken(accessToken)
                            .WithTimeout(120)
                            .DeleteAsync()
                            .ReceiveJson<T>();
                    else
                        returnResult = await (url + "?api-version=" + ApiVersion)
                            .WithOAuthBearerToken(accessToken)
                            .WithTimeout(120)
                            .SendJsonAsync(HttpMethod.Delete, body)
                            .ReceiveJson<T>();
                }
                else
                {
                    if (body == null)
                        returnResult = await (url + "?api-version=" + ApiVersion)
                            .WithTimeout(120)
                            .DeleteAsync()
                            .ReceiveJson<T>();
                    else
                        returnResult = await (url + "?api-version=" + ApiVersion)
                            .WithTimeout(120)
                            .SendJsonAsync(HttpMethod.Delete, body)
                            .ReceiveJson<T>();
                }
            }
            catch (FlurlHttpException ex)
            {
                returnResult = new T
                {
                    IsSuccess = false,
                    Errors = new List<string> { ex.Message },
                    ResponseStatusCode = ex.Call.HttpStatus.HasValue ? (int) ex.Call.HttpStatus.Value : 500
                };
            }
            catch (NoInternetException ex)
            {
                throw new NoInternetException(ex.Message);
            }
            catch (Exception ex)
            {
                returnResult = new T
                {
                    IsSuccess = false,
                    Errors = new List<string> { ex.Message },
                    ResponseStatusCode = 500
                };
            }

            if (returnResult.ResponseStatusCode == 401)
            {
                ViewModelAction?.BackToPin();
            }

            return returnResult;
        }
    }
}
