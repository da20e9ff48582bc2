/*
 * Wraps calls to a web API that needs a bearer token obtained with a username and password from an
 * identity server. Connection settings are read once from a JSON file packaged with the app and
 * kept in a static field. Each request method builds a fresh HttpClient through CreateHttpClient,
 * which reuses the shared BearerToken until it is empty or its assumed lifetime has passed. On a
 * 401 reply the token is cleared so the next client fetches a new one; most methods then retry
 * once. Errors are reported to Sentry.
 */
using IdentityModel.Client;
using DormeLia.Common;
using DormeLia.Common.Interface;
using DormeLia.Common.Model;
using DormeLia.Common.Resources;
using Newtonsoft.Json;
using Sentry;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DormeLia.BLL_APIServices
{
    public static class ApiConnection
    {
        /// <summary>
        /// Starts at the current time, so the first CreateHttpClient call treats the token as
        /// expired; afterwards it is set to the fetch time plus CookielifetimeSeconds.
        /// </summary>
        public static DateTime TokenExpiryDate { get; set; } = DateTime.Now;

        /// <summary>
        /// 10800 seconds, that is three hours, is assumed as the token lifetime; the token
        /// response's own expiry is never read.
        /// </summary>
        public static int CookielifetimeSeconds { get; private set; } = 10800;

        /// <summary>
        /// Value in seconds, applied as the timeout of every client that CreateHttpClient builds.
        /// </summary>
        public static int ConnectionTimeout { get; set; } = 60;

        /// <summary>
        /// Stays null until Init deserializes the settings file; it supplies the identity server
        /// address, client id and secret, and the API base path.
        /// </summary>
        private static DormeLia.Common.Preferences _preferences;

        /// <summary>
        /// Shared by all requests; null or empty makes CreateHttpClient request a new token.
        /// </summary>
        public static string BearerToken { get; set; }

        public static bool ChangeCheck { get; set; } = false;

        /// <summary>
        /// Returns true both when settings are already loaded and when the file parses to null, so
        /// true does not guarantee _preferences is set; any exception while opening or parsing is
        /// sent to Sentry and gives false.
        /// </summary>
        public static async Task<bool> Init(string file)
        {
            try
            {
                // If preference is not initialized
                if (_preferences == null)
                {
                    using (var stream = await FileSystem.OpenAppPackageFileAsync(file))
                    using (var reader = new StreamReader(stream))
                    {
                        var contents = await reader.ReadToEndAsync();

                        // A null result leaves _preferences null, so a later call tries the file
                        // again.
                        var pref = JsonConvert.DeserializeObject<DormeLia.Common.Preferences>(contents);

                        // If successfully
                        if (pref != null)
                        {
                            _preferences = pref;
                        }
                    }
                }

                // Validate success
                return true;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);

                // Validate failed
                return false;
            }
        }

        /// <summary>
        /// Uses the OAuth password grant; returns the access token, or an empty string when a
        /// credential is missing, settings could not be loaded, or the server answers with an
        /// error.
        /// </summary>
        public static async Task<string> GetTokenAsync(string username, string password)
        {
            // Validate new Connection
            bool success = true;
            // Loads the settings on first use; the null-conditional reads below cover the case
            // where Init succeeded but the file parsed to null.
            if (_preferences == null) success = await Init(AppResourcesLib.JsonFile);

            // Check
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password) || !success) return string.Empty;

            using (HttpClient client = new HttpClient())
            {
                // Get Bearer Token
                var tokenResponse = await client.RequestPasswordTokenAsync(new PasswordTokenRequest
                {
                    Address = _preferences?.IdentityServer ?? "",
                    ClientId = _preferences?.User,
                    ClientSecret = _preferences?.Code,

                    UserName = username,
                    Password = password,

                    GrantType = "password"
                });

                // Validate error
                if (tokenResponse.IsError)
                {
                    // The error only goes to the console, and callers see just the empty string.
                    System.Console.WriteLine(tokenResponse.Error);
                    return string.Empty;
                }
                else
                {
                    // Validate success
                    return tokenResponse.AccessToken;
                }
            }
        }

        /// <summary>
        /// The caller owns and must dispose the returned client. The token is refreshed only when
        /// empty or expired: one fetched at 10:00 is reused until 13:00. If the fetch returns an
        /// empty string, the expiry still moves forward, but the empty token forces another fetch
        /// on the next call.
        /// </summary>
        private static async Task<HttpClient> CreateHttpClient(string username, string password)
        {
            HttpClient client = new HttpClient();

            // Validate if Bearer Token need to be requested
            if (string.IsNullOrEmpty(BearerToken) || TokenExpiryDate <= DateTime.Now)
            {
                BearerToken = await GetTokenAsync(username, password);
                TokenExpiryDate = DateTime.Now.AddSeconds(CookielifetimeSeconds);
            }

            // Timeout
            client.Timeout = new TimeSpan(0, 0, 0, ConnectionTimeout); // Days / Hours / Minute / Seconds

            // Bearer Token
            client.SetBearerToken(BearerToken);

            // ApiPath is read without a null check, so settings must be loaded by now; the token
            // request above loads them on the first call.
            client.BaseAddress = new System.Uri(_preferences.ApiPath);

            // Validate success
            return client;
        }

        /// <summary>
        /// Posts the login as JSON and returns the deserialized User, or null for any status other
        /// than 200. A 401 clears the token and retries once with a client holding a freshly
        /// fetched token.
        /// </summary>
        public static async Task<IUser> LoginAsync(IUserLogin login)
        {
            var json = JsonConvert.SerializeObject(login);
            string apimethod = "/api/App/Login";
            HttpContent content = new StringContent(json);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            using (HttpClient client = await CreateHttpClient(login.Username, login.Password))
            {
                var response = await client.PostAsync(apimethod, content);

                // If Bearer Token is invalid
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Reset Bearer Token
                    BearerToken = string.Empty;

                    // If building the retry client or sending fails, the exception goes to Sentry
                    // and control falls through to the check below, where the original 401 yields
                    // null.
                    try
                    {
                        using (HttpClient retryClient = await CreateHttpClient(login.Username, login.Password))
                        {
                            response = await retryClient.PostAsync(apimethod, content);

                            // If failed
                            if (response.StatusCode != HttpStatusCode.OK) return null;
                            else
                            {
                                var responseContent = await response.Content.ReadAsStringAsync();

                                // Validate success
                                return JsonConvert.DeserializeObject<User>(responseContent);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        SentrySdk.CaptureException(e);
                    }
                }

                // Handles the first response when it was not a 401, or the 401 left behind by a
                // failed retry.
                if (response.StatusCode != HttpStatusCode.OK) return null;
                else
                {
                    var responseContent = await response.Content.ReadAsStringAsync();

                    // Validate success
                    return JsonConvert.DeserializeObject<User>(responseContent);
                }
            }
        }

        /// <summary>
        /// Unlike the other methods there is no retry: a 401 only clears the token so the next call
        /// fetches a new one, and then the status check throws.
        /// </summary>
        public static async Task<IUser> DataUploadAsync(IUserLogin login)
        {
            // Serialization
            var json = JsonConvert.SerializeObject(login);
            string apimethod = "/api/App/Result";
            HttpContent content = new StringContent(json);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");


            using (HttpClient client = await CreateHttpClient(login.Username, login.Password))
            {
                var response = await client.PostAsync(apimethod, content);

                // If Bearer Token is invalid
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Reset Bearer Token
                    BearerToken = string.Empty;
                }

                // Validate failed
                response.EnsureSuccessStatusCode();

                // Validate success
                return JsonConvert.DeserializeObject<User>(await response.Content.ReadAsStringAsync());
            }
        }

        /// <summary>
        /// Same single-retry flow as LoginAsync, but the body is parsed as a bool and a failed
        /// status throws instead of returning null.
        /// </summary>
        public static async Task<bool> SupportRequestAsync(ISupportFormular support, string username, string password)
        {
            // Serialization
            var json = JsonConvert.SerializeObject(support);
            string apimethod = "/api/App/Support";
            HttpContent content = new StringContent(json);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");


            using (HttpClient client = await CreateHttpClient(username, password))
            {
                var response = await client.PostAsync(apimethod, content);

                // If Bearer Token is invalid
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Reset Bearer Token
                    BearerToken = string.Empty;

                    // If the retry throws, response still holds the first 401 and the status check
                    // below throws.
                    try
                    {
                        using (HttpClient retryClient = await CreateHttpClient(username, password))
                        {
                            // Disposing retryClient does not dispose the response, so reading its
                            // content below still works.
                            response = await retryClient.PostAsync(apimethod, content);
                        }
                    }
                    catch (Exception e)
                    {
                        SentrySdk.CaptureException(e);
                    }
                }

                // Validate failed
                response.EnsureSuccessStatusCode();

                // Validate success
                return JsonConvert.DeserializeObject<bool>(await response.Content.ReadAsStringAsync());
            }
        }

        /// <summary>
        /// Follows the same flow as SupportRequestAsync against the reset endpoint, returning the
        /// bool from the response body.
        /// </summary>
        public static async Task<bool> ResetReferenceDayAsync(IResetReferenceDay referenceDay, string username, string password)
        {
            // Serialization
            var json = JsonConvert.SerializeObject(referenceDay);
            string apimethod = "/api/App/ResetReferenceDay";
            HttpContent content = new StringContent(json);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");


            using (HttpClient client = await CreateHttpClient(username, password))
            {
                var response = await client.PostAsync(apimethod, content);

                // If Bearer Token is invalid
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Reset Bearer Token
                    BearerToken = string.Empty;

                    // An exception here is sent to Sentry; the earlier 401 then reaches the status
                    // check and throws.
                    try
                    {
                        using (HttpClient retryClient = await CreateHttpClient(username, password))
                        {
                            // Disposing retryClient does not dispose the response, so reading its
                            // content below still works.
                            response = await retryClient.PostAsync(apimethod, content);
                        }
                    }
                    catch (Exception e)
                    {
                        SentrySdk.CaptureException(e);
                    }
                }

                // Validate failed
                response.EnsureSuccessStatusCode();

                // Validate success
                return JsonConvert.DeserializeObject<bool>(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
