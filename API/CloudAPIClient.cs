/*
 * Wraps every call the mobile app makes to the MitaNex web API behind typed async methods. Public
 * methods build a route, either a constant or one derived from the model type by ResourceRoute,
 * plus a query string from Query, and pass it to SendAsync. SendAsync adds the API key and the
 * current user's bearer token, retries transient failures and returns the raw response.
 * ReadContentAsync turns a failed response into an exception and Deserialize turns the body into
 * the result type, so most methods return a typed value or throw UnauthorizedAccessException or
 * APIException. Login and the password calls instead hand server refusals back as values. One
 * static HttpClient and one set of serializer settings serve every request SendAsync sends, and
 * the API URL, key and token are read again on each request.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.Maui.ApplicationModel;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.API.ResponseModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;
using Polly.Retry;

namespace MitaNex.Mobile.API
{
    /// <summary>
    /// Client of the MitaNex API at ApplicationVariable.APIUrl. Every route is written here:
    /// a model type T is served at api/{resource of T} (see ResourceRoute), the special calls use the constants below.
    /// </summary>
    public class CloudAPIClient : ICloudAPIClient
    {
        #region Routes

        private const string AuthenticationRoute = "api/Authentication";
        private const string ResetPasswordRoute = "api/Users/ResetPassword";
        private const string ForgottenPasswordRoute = "api/Users/ForgottenPassword";
        private const string AppVersionStatusRoute = "api/MobileVersionReleases/Status";
        private const string ServerTimeRoute = "api/ServerTime";
        private const string DocumentFilesRoute = "api/DocumentFiles";
        private const string MediaFilesRoute = "api/MediaFiles";
        private const string ReportFilesRoute = "api/ReportFiles";
        /// <summary>
        /// Appended to a resource route for bulk writes, giving api/{resource}/Collection.
        /// </summary>
        private const string CollectionRoute = "Collection";
        /// <summary>
        /// Sent as the platform query value of the version-status check.
        /// </summary>
        private const string Platform = "Android";

        #endregion

        #region Fields

        /// <summary>
        /// Header name for the API key, used both by CreateHTTPClient and per request in SendAsync.
        /// </summary>
        private const string ApiKeyHeader = "ApiKey";

        /// <summary>
        /// Used for every request sent by SendAsync. It has no default headers, so the key and
        /// token are set on each message and follow changes to ApplicationVariable between calls.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Dates are written and read in ISO 8601. Null properties are left out of request bodies,
        /// and null JSON values don't overwrite members while reading.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
        {
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// Retries a request that failed for a transient reason (no connection, 5xx, 408) three times, waiting a little longer each time.
        /// </summary>
        public static readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy = Policy
            .Handle<HttpRequestException>()
            .OrResult<HttpResponseMessage>(r => (int)r.StatusCode >= 500 || r.StatusCode == HttpStatusCode.RequestTimeout)
            .WaitAndRetryAsync(3, attempt => TimeSpan.FromMilliseconds(250 * attempt));

        #endregion

        #region HTTP client

        /// <summary>
        /// An HttpClient for the current API with the API key and, when given, the user's token; relative URLs resolve against the API URL.
        /// </summary>
        public static HttpClient CreateHTTPClient(string token)
        {
            // The base address gets exactly one trailing slash. Without it, a base URL ending in a
            // path segment would have that segment replaced, not extended, when a relative URL is
            // resolved.
            var httpClient = new HttpClient
            {
                BaseAddress = new Uri(ApplicationVariable.APIUrl.TrimEnd('/') + "/")
            };
            httpClient.DefaultRequestHeaders.Add(ApiKeyHeader, ApplicationVariable.APIKey);
            // A null or empty token leaves the Authorization header unset, so only the API key is
            // sent.
            if (!string.IsNullOrEmpty(token))
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            return httpClient;
        }

        #endregion

        #region Authentication and account

        /// <summary>
        /// Never throws on an HTTP failure status: the caller gets the parsed body together with
        /// the numeric status. Network failures that outlast the retries still throw
        /// HttpRequestException from SendAsync.
        /// </summary>
        public async Task<(AuthenticationResponse, int)> Login(string username, string password)
        {
            using var response = await SendAsync(HttpMethod.Post, AuthenticationRoute, new { Username = username, Password = password });
            var content = await response.Content.ReadAsStringAsync();

            AuthenticationResponse authentication = null;
            // A body that isn't JSON, such as an HTML error page, is logged and treated as an
            // empty response instead of failing the call.
            try
            {
                authentication = JsonConvert.DeserializeObject<AuthenticationResponse>(content, _jsonSettings);
            }
            catch (JsonException ex)
            {
                Logging.LogException(ex);
            }

            // An empty body deserializes to null, so a fresh object ensures the first item of the
            // tuple is never null.
            authentication ??= new AuthenticationResponse();
            // The server's own message wins. The HTTP reason phrase only fills in when a failure
            // comes back without one.
            if (!response.IsSuccessStatusCode && string.IsNullOrEmpty(authentication.Message))
            {
                authentication.Message = response.ReasonPhrase;
            }
            return (authentication, (int)response.StatusCode);
        }

        public Task<ResetPasswordResponse> ResetPassword(string username, string currentPassword, string newPassword)
        {
            // Goes through PostForMessageAsync, so a 400 refusal carrying a message comes back as
            // a value, not an exception.
            return PostForMessageAsync<ResetPasswordResponse>(ResetPasswordRoute, new
            {
                Username = username,
                CurrentPassword = currentPassword,
                NewPassword = newPassword
            });
        }

        public Task<MessageResponse> ForgottenPassword(string username, string mobileno)
        {
            return PostForMessageAsync<MessageResponse>(ForgottenPasswordRoute, new { Username = username, MobileNumber = mobileno });
        }

        public Task<MobileVersionReleaseModel> GetAppVersionStatus()
        {
            // Both values pass through Query, so the version string is URL-escaped.
            return GetAsync<MobileVersionReleaseModel>(AppVersionStatusRoute + Query(("version", AppInfo.VersionString), ("platform", Platform)));
        }

        public async Task<DateTime?> GetServerUTCNow()
        {
            // Deserialized as nullable, so a JSON null body gives null.
            var serverTime = await GetAsync<DateTime?>(ServerTimeRoute);
            // ToUniversalTime works from the value's Kind. Text ending in Z stays UTC, text with
            // an offset is read as Local and shifted to UTC, and text without either is
            // Unspecified and treated as device-local.
            return serverTime?.ToUniversalTime();
        }

        #endregion

        #region Reading records

        public Task<T> GetByIdAsync<T>(int id, Dictionary<string, string> additionalParams = null) where T : BaseResponseModel
        {
            // Dictionary entries become extra query parameters, and Query drops null values.
            // Example: id 12 with {"include":"all"} on a type routed to api/Forms gives
            // api/Forms/12?include=all.
            var parameters = additionalParams?.Select(p => (p.Key, (object)p.Value)).ToArray() ?? [];
            return GetAsync<T>($"{ResourceRoute<T>()}/{id}{Query(parameters)}");
        }

        public Task<IList<T>> GetListByIdAsync<T>(int referenceId) where T : BaseResponseModel
        {
            // Uses the default query name id.
            return GetListByIdAsync<T>(referenceId, null);
        }

        public async Task<IList<T>> GetListByIdAsync<T>(int referenceId, string idName) where T : BaseResponseModel
        {
            // idName picks the query parameter name. For referenceId 7 and idName null the route
            // ends in ?id=7.
            var route = ResourceRoute<T>() + Query((idName ?? "id", referenceId));
            using var response = await SendAsync(HttpMethod.Get, route);
            // A failure status throws here before parsing. A success body that isn't JSON makes
            // JToken.Parse throw JsonReaderException.
            var content = await ReadContentAsync(response);

            // A plain array, or the first page of a paged list
            var token = JToken.Parse(content);
            // An array body is the whole result, and no further requests are made.
            if (token is JArray array)
            {
                return array.ToObject<List<T>>(JsonSerializer.Create(_jsonSettings));
            }

            // Otherwise the body is a page, and a missing Results list becomes empty.
            var page = token.ToObject<PaginatedResponse<T>>(JsonSerializer.Create(_jsonSettings));
            var results = page.Results ?? new List<T>();
            // The remaining pages are fetched from the Next link and appended in order. Next may
            // be an absolute http(s) URL or a relative route, since ToUri accepts both.
            if (!string.IsNullOrEmpty(page.Next))
            {
                results.AddRange(await GetAllPagesAsync<T>(page.Next));
            }
            return results;
        }

        public Task<List<T>> GetAllPagesByReferenceAsync<T>(Guid referenceId) where T : BaseResponseModel
        {
            return GetAllPagesAsync<T>(ResourceRoute<T>() + Query(("referenceId", referenceId)));
        }

        public Task<List<T>> GetAllPagesByIDAsync<T>(int id) where T : BaseResponseModel
        {
            return GetAllPagesAsync<T>(ResourceRoute<T>() + Query(("id", id)));
        }

        public Task<List<T>> GetAllPagesByFromDateTimeAsync<T>(DateTime? fromDateTime) where T : BaseResponseModel
        {
            // Query drops a null fromDateTime, so the request has no date filter. Otherwise the
            // value goes out in invariant round-trip ("o") form.
            return GetAllPagesAsync<T>(ResourceRoute<T>() + Query(("fromDateTime", fromDateTime)));
        }

        public Task<List<T>> GetAllPagesByReferenceAndFromDateAsync<T>(Guid referenceId, DateTime? fromDateTime) where T : BaseResponseModel
        {
            return GetAllPagesAsync<T>(ResourceRoute<T>() + Query(("referenceId", referenceId), ("fromDateTime", fromDateTime)));
        }

        /// <summary>
        /// GET relativeUrl with the filter's public properties as the query.
        /// </summary>
        public Task<TResult> Get<TFilter, TResult>(TFilter filter, string relativeUrl)
        {
            // Indexers are skipped because GetValue would need index arguments. Example: a filter
            // with Status = "Open", Page = 2 and Name = null yields ?Status=Open&Page=2, with
            // names kept as declared.
            var parameters = typeof(TFilter).GetProperties()
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => (p.Name, p.GetValue(filter)))
                .ToArray();
            return GetAsync<TResult>(relativeUrl + Query(parameters));
        }

        #endregion

        #region Files

        public Task<FileModel> GetDocumentFileAsync(string fileReferendId, string appReferenceId, AppType appType)
        {
            // appType goes out as the enum's ToString text via Convert.ToString.
            return GetAsync<FileModel>(DocumentFilesRoute + Query(("fileReferenceId", fileReferendId), ("appReferenceId", appReferenceId), ("appType", appType)));
        }

        public Task<FileModel> GetMediaFileAsync(string mediaReferendId, string submissionReferenceId)
        {
            return GetAsync<FileModel>(MediaFilesRoute + Query(("mediaReferenceId", mediaReferendId), ("submissionReferenceId", submissionReferenceId)));
        }

        public Task<FileModel> GetReportFileAsync(int formSubmissionId, bool isOneToMany, int reportId)
        {
            // FormatValue writes isOneToMany in lowercase as true or false.
            return GetAsync<FileModel>(ReportFilesRoute + Query(("formSubmissionId", formSubmissionId), ("isOneToMany", isOneToMany), ("reportId", reportId)));
        }

        public async Task<byte[]> DownloadFileAsync(string fileUrl)
        {
            // fileUrl may be an absolute link on another host. SendAsync then sends neither the
            // API key nor the token.
            using var response = await SendAsync(HttpMethod.Get, fileUrl);
            // On a failure status ReadContentAsync always throws, so the bytes are only read from
            // a successful response.
            if (!response.IsSuccessStatusCode)
            {
                await ReadContentAsync(response);
            }
            return await response.Content.ReadAsByteArrayAsync();
        }

        #endregion

        #region Writing records

        public async Task Post<T>(T record)
        {
            // The response body is discarded, but ReadContentAsync is still called so that a
            // failure status throws.
            using var response = await SendAsync(HttpMethod.Post, ResourceRoute<T>(), record);
            await ReadContentAsync(response);
        }

        public async Task Put<T>(T record)
        {
            using var response = await SendAsync(HttpMethod.Put, ResourceRoute<T>(), record);
            await ReadContentAsync(response);
        }

        public async Task<T2> Post<T, T2>(T record) where T2 : BaseResponseModel
        {
            // T picks the route and body, and T2 the response shape. Example: a
            // CommentUpdateRequestModel is sent to api/Comments.
            using var response = await SendAsync(HttpMethod.Post, ResourceRoute<T>(), record);
            return Deserialize<T2>(await ReadContentAsync(response));
        }

        public async Task<T2> Put<T, T2>(T record) where T2 : BaseResponseModel
        {
            using var response = await SendAsync(HttpMethod.Put, ResourceRoute<T>(), record);
            return Deserialize<T2>(await ReadContentAsync(response));
        }

        public async Task PutCollection<T>(IEnumerable<T> records)
        {
            // All records go in one request. The enumerable is materialised once with ToList
            // before serialization.
            using var response = await SendAsync(HttpMethod.Put, $"{ResourceRoute<T>()}/{CollectionRoute}", records.ToList());
            await ReadContentAsync(response);
        }

        public async Task Patch<T>(T record)
        {
            using var response = await SendAsync(HttpMethod.Patch, ResourceRoute<T>(), record);
            await ReadContentAsync(response);
        }

        public async Task Delete<T>(T record)
        {
            // The record travels as the JSON body of the DELETE, and the route carries no id.
            using var response = await SendAsync(HttpMethod.Delete, ResourceRoute<T>(), record);
            await ReadContentAsync(response);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The route of a model type: its name less "Model", then less "Request", then less "Insert"/"Update"/"Upload",
        /// made plural ("+s" unless it ends in "s" or "Media"). FormSubmissionInsertRequestModel → api/FormSubmissions.
        /// </summary>
        private static string ResourceRoute<T>()
        {
            // Each trim runs once, in this order. TrimSuffix leaves a name equal to the suffix
            // alone, so a type named just Model maps to api/Models.
            var name = TrimSuffix(typeof(T).Name, "Model");
            name = TrimSuffix(name, "Request");
            foreach (var suffix in new[] { "Insert", "Update", "Upload" })
            {
                name = TrimSuffix(name, suffix);
            }

            // MediaUploadModel becomes MediaUpload and then Media, which stays as it is. A name
            // already ending in s, such as Status, is not pluralised again.
            if (!name.EndsWith("s") && !name.EndsWith("Media"))
            {
                name += "s";
            }
            return "api/" + name;
        }

        private static string TrimSuffix(string name, string suffix)
        {
            // The strict length check keeps at least one character.
            return name.Length > suffix.Length && name.EndsWith(suffix) ? name[..^suffix.Length] : name;
        }

        private static string Query(params (string Name, object Value)[] parameters)
        {
            // Null values are dropped, and names and values are percent-escaped. Example:
            // ("referenceId", null), ("id", 7) gives ?id=7, and a space in a value becomes %20.
            var pairs = parameters
                .Where(p => p.Value != null)
                .Select(p => Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(FormatValue(p.Value)))
                .ToList();
            // When no pairs survive, there is no "?" at all.
            return pairs.Count == 0 ? string.Empty : "?" + string.Join("&", pairs);
        }

        private static string FormatValue(object value)
        {
            // Invariant culture keeps numbers and dates independent of the device locale, so 1.5
            // stays 1.5 rather than 1,5. Booleans are lowercased because Convert.ToString would
            // give True or False.
            return value switch
            {
                DateTime dateTime => dateTime.ToString("o", CultureInfo.InvariantCulture),
                DateTimeOffset dateTimeOffset => dateTimeOffset.ToString("o", CultureInfo.InvariantCulture),
                bool boolean => boolean ? "true" : "false",
                _ => Convert.ToString(value, CultureInfo.InvariantCulture)
            };
        }

        private static Uri ToUri(string route)
        {
            // Only http and https count as absolute. On Unix-like platforms a leading-slash route
            // such as /api/x parses as an absolute file URI, and it still has to be resolved
            // against the API URL.
            if (Uri.TryCreate(route, UriKind.Absolute, out var absolute) && (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps))
            {
                return absolute;
            }
            // Relative routes are joined with exactly one slash. ToUri(string.Empty) therefore
            // yields the API base itself, which SendAsync uses for its host check.
            return new Uri(ApplicationVariable.APIUrl.TrimEnd('/') + "/" + route.TrimStart('/'));
        }

        /// <summary>
        /// Sends a request with the API key and the user's token, retrying transient failures. A timeout surfaces as HttpRequestException.
        /// </summary>
        private static async Task<HttpResponseMessage> SendAsync(HttpMethod method, string route, object body = null)
        {
            var uri = ToUri(route);
            // The body is serialized once, outside the retry, and reused for every attempt.
            var json = body == null ? null : JsonConvert.SerializeObject(body, _jsonSettings);
            // Compares scheme, host and port of the target with the API base, ignoring case. The
            // key and token are only attached when they match.
            var isApiHost = Uri.Compare(uri, ToUri(string.Empty), UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
            var apiKey = isApiHost ? ApplicationVariable.APIKey : null;
            // Both values are read once here, so every retry of this call carries the same token
            // even if ApplicationVariable changes meanwhile.
            var token = isApiHost ? ApplicationVariable.CurrentUserToken : null;

            try
            {
                // Up to four attempts in all: the first, then three retries after 250, 500 and 750
                // ms, on HttpRequestException, any 5xx or 408. When the retries run out on a
                // status, that last response is returned, not thrown.
                return await _retryPolicy.ExecuteAsync(async () =>
                {
                    // A new HttpRequestMessage is built for each attempt because HttpClient
                    // refuses to send the same message twice.
                    using var request = new HttpRequestMessage(method, uri);
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    if (apiKey != null)
                    {
                        request.Headers.Add(ApiKeyHeader, apiKey);
                    }
                    if (!string.IsNullOrEmpty(token))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    }
                    if (json != null)
                    {
                        request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                    }
                    return await _httpClient.SendAsync(request);
                });
            }
            catch (TaskCanceledException ex)
            {
                // The retry policy doesn't handle TaskCanceledException, so a timeout ends the
                // call at once. It is rethrown as HttpRequestException naming the method and path.
                throw new HttpRequestException($"{method} {uri.AbsolutePath} timed out", ex);
            }
        }

        /// <summary>
        /// The body of a successful response; 401 throws UnauthorizedAccessException, any other failure APIException with the server's message.
        /// </summary>
        private static async Task<string> ReadContentAsync(HttpResponseMessage response)
        {
            // The body is read before the status is checked so that a failure's message can be
            // taken from it.
            var content = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                return content;
            }

            // Example: a 404 with {"Message":"No such form"} throws APIException("No such form"),
            // while a 502 with an HTML page falls back to "502 Bad Gateway".
            var message = MessageOf(content) ?? $"{(int)response.StatusCode} {response.ReasonPhrase}";
            // Only 401 maps to UnauthorizedAccessException. Every other non-success status, 403
            // included, becomes APIException.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedAccessException(message);
            }
            throw new APIException(message);
        }

        private static string MessageOf(string content)
        {
            try
            {
                // The body must be a top-level object with a property named exactly Message, since
                // JObject lookup is case-sensitive. Arrays, plain text or a missing property give
                // null.
                return JObject.Parse(content).Value<string>("Message");
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static async Task<T> GetAsync<T>(string route)
        {
            using var response = await SendAsync(HttpMethod.Get, route);
            // Failure statuses throw, and success bodies are deserialized to T.
            return Deserialize<T>(await ReadContentAsync(response));
        }

        private static async Task<List<T>> GetAllPagesAsync<T>(string route) where T : BaseResponseModel
        {
            var results = new List<T>();
            var next = route;
            // Follows Next links until one is null or empty, appending each page's Results in
            // server order. A JSON null body ends the loop too, because page is then null.
            while (!string.IsNullOrEmpty(next))
            {
                // ToUri passes an absolute http(s) Next link through unchanged.
                var page = await GetAsync<PaginatedResponse<T>>(next);
                if (page?.Results != null)
                {
                    results.AddRange(page.Results);
                }
                next = page?.Next;
            }
            return results;
        }

        /// <summary>
        /// The password routes answer their message with 200 or, when the request is refused, 400.
        /// </summary>
        private static async Task<T> PostForMessageAsync<T>(string route, object body) where T : MessageResponse
        {
            // HttpClient buffers the body by default, so it can be read here and again in
            // ReadContentAsync.
            using var response = await SendAsync(HttpMethod.Post, route, body);
            // A 400 whose body carries a Message is returned as a normal result. A 400 without one
            // falls through and throws like any other failure. A 400 body that isn't JSON makes
            // Deserialize throw APIException.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var refusal = Deserialize<T>(await response.Content.ReadAsStringAsync());
                if (!string.IsNullOrEmpty(refusal?.Message))
                {
                    return refusal;
                }
            }
            // Success bodies are deserialized to T, and other failures throw from
            // ReadContentAsync.
            return Deserialize<T>(await ReadContentAsync(response));
        }

        private static T Deserialize<T>(string content)
        {
            try
            {
                // Only JSON errors are wrapped. They are logged, then rethrown as APIException
                // with the original as the inner exception.
                return JsonConvert.DeserializeObject<T>(content, _jsonSettings);
            }
            catch (JsonException ex)
            {
                Logging.LogException(ex);
                throw new APIException("The server's answer could not be read", ex);
            }
        }

        #endregion
    }
}
