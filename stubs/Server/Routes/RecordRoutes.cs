// Stand-in for the MitaNex API server: GET api/{resource} (paged, filtered) and GET api/{resource}/{id}, for every declared resource.
using System.Globalization;
using MitaNex.Server.Json;
using MitaNex.Server.Store;
using Microsoft.Extensions.Primitives;

namespace MitaNex.Server.Routes;

internal static class RecordRoutes
{
    public static void Map(IEndpointRouteBuilder api, ApiStore store)
    {
        api.MapGet("/{resource}", (HttpContext context, string resource) =>
        {
            lock (store.Gate)
            {
                var entries = Filter(Find(store, resource), context.CurrentUser(), context.Request.Query);
                return Page(context.Request, entries.Select(e => e.Model).ToList());
            }
        });

        api.MapGet("/{resource}/{id:int}", (HttpContext context, string resource, int id) =>
        {
            lock (store.Gate)
            {
                var found = Find(store, resource);
                var entry = found.OwnId == null
                    ? null
                    : found.VisibleTo(context.CurrentUser()).FirstOrDefault(e => e.Matches(found.OwnId, id.ToString(CultureInfo.InvariantCulture)));
                return entry == null
                    ? ApiJson.Message(StatusCodes.Status404NotFound, $"No {found.Name} record {id}")
                    : ApiJson.Ok(entry.Model);
            }
        });
    }

    public static Resource Find(ApiStore store, string name)
    {
        return store.TryGetResource(name, out var resource)
            ? resource
            : throw new ApiProblem(StatusCodes.Status404NotFound, $"No resource api/{name}");
    }

    /// <summary>
    /// The records the user may see, narrowed by ?id= (the resource's id key), ?referenceId= (any of its reference keys),
    /// ?fromDateTime= (changed since) and ?{Property}={value} for any other key or model property.
    /// </summary>
    public static IEnumerable<Entry> Filter(Resource resource, ApiUser user, IQueryCollection query)
    {
        var entries = resource.VisibleTo(user);
        foreach (var (name, values) in query)
        {
            var text = values.ToString();
            switch (name.ToLowerInvariant())
            {
                case "page":
                    break;
                case "id":
                    var idKey = resource.Id ?? throw new ApiProblem(StatusCodes.Status400BadRequest, $"api/{resource.Name} has no id filter");
                    entries = entries.Where(e => e.Matches(idKey, text));
                    break;
                case "referenceid":
                    if (resource.References.Length == 0)
                    {
                        throw new ApiProblem(StatusCodes.Status400BadRequest, $"api/{resource.Name} has no referenceId filter");
                    }
                    entries = entries.Where(e => resource.References.Any(key => e.Matches(key, text)));
                    break;
                case "fromdatetime":
                    var from = ParseUtc(text);
                    entries = entries.Where(e => resource.Changed(e, user) >= from);
                    break;
                default:
                    entries = entries.Where(e => e.Matches(name, text));
                    break;
            }
        }
        return entries;
    }

    private static IResult Page(HttpRequest request, List<object> items)
    {
        var page = int.TryParse(request.Query["page"], out var number) && number > 1 ? number : 1;
        return ApiJson.Ok(new
        {
            Results = items.Skip((page - 1) * ApiStore.PageSize).Take(ApiStore.PageSize).ToList(),
            Previous = page > 1 ? PageUrl(request, page - 1) : null,
            Next = page * ApiStore.PageSize < items.Count ? PageUrl(request, page + 1) : null
        });
    }

    private static string PageUrl(HttpRequest request, int page)
    {
        var query = request.Query
            .Where(q => !q.Key.Equals("page", StringComparison.OrdinalIgnoreCase))
            .Append(new KeyValuePair<string, StringValues>("page", page.ToString(CultureInfo.InvariantCulture)));
        return $"{request.Scheme}://{request.Host}{request.PathBase}{request.Path}{QueryString.Create(query)}";
    }

    public static DateTime ParseUtc(string text)
    {
        // A '+' of an offset typed unescaped in a URL arrives as a space
        return DateTime.TryParse(text.Replace(' ', '+'), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var value)
            ? value
            : throw new ApiProblem(StatusCodes.Status400BadRequest, $"fromDateTime '{text}' is not an ISO 8601 date");
    }
}
