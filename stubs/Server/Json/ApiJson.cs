// Stand-in for the MitaNex API server: JSON in and out with Newtonsoft, as the app's client reads and writes it.
using Newtonsoft.Json;

namespace MitaNex.Server.Json;

internal static class ApiJson
{
    public static JsonSerializerSettings Settings { get; } = new()
    {
        DateFormatHandling = DateFormatHandling.IsoDateFormat,
        NullValueHandling = NullValueHandling.Ignore,
        Converters = { new FormResponseConverter() }
    };

    public static string Serialize(object value)
    {
        return JsonConvert.SerializeObject(value, Settings);
    }

    public static async Task<T> ReadAsync<T>(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        var text = await reader.ReadToEndAsync();
        try
        {
            return JsonConvert.DeserializeObject<T>(text, Settings)
                ?? throw new ApiProblem(StatusCodes.Status400BadRequest, "The request has no body");
        }
        catch (JsonException ex)
        {
            throw new ApiProblem(StatusCodes.Status400BadRequest, "The request body is not valid: " + ex.Message);
        }
    }

    public static IResult Ok(object value, int status = StatusCodes.Status200OK)
    {
        return Results.Text(Serialize(value), "application/json", statusCode: status);
    }

    public static IResult Message(int status, string message)
    {
        return Ok(new { Message = message }, status);
    }
}
