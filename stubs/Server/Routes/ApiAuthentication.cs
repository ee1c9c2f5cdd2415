// Stand-in for the MitaNex API server: the API key and Bearer token checks.
using MitaNex.Server.Json;
using MitaNex.Server.Store;

namespace MitaNex.Server.Routes;

internal static class ApiAuthentication
{
    private const string ApiKeyHeader = "ApiKey";
    private const string UserItem = "MitaNex.User";

    /// <summary>Every route of the group needs a known API key and the token of a signed-in user (else 401).</summary>
    public static RouteGroupBuilder RequireSignedInUser(this RouteGroupBuilder group, ApiStore store)
    {
        return group.AddEndpointFilter(async (context, next) =>
        {
            var http = context.HttpContext;
            if (!HasApiKey(store, http.Request))
            {
                return ApiJson.Message(StatusCodes.Status401Unauthorized, "Unknown API key");
            }

            ApiUser user;
            lock (store.Gate)
            {
                user = store.UserOfToken(BearerToken(http.Request));
            }
            if (user == null)
            {
                return ApiJson.Message(StatusCodes.Status401Unauthorized, "The access token is missing or no longer valid: sign in again");
            }

            http.Items[UserItem] = user;
            return await next(context);
        });
    }

    public static bool HasApiKey(ApiStore store, HttpRequest request)
    {
        var key = request.Headers[ApiKeyHeader].ToString();
        lock (store.Gate)
        {
            return store.ApiKeys.Contains(key);
        }
    }

    public static ApiUser CurrentUser(this HttpContext context)
    {
        return (ApiUser)context.Items[UserItem];
    }

    private static string BearerToken(HttpRequest request)
    {
        var authorization = request.Headers.Authorization.ToString();
        return authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? authorization["Bearer ".Length..].Trim() : null;
    }
}
