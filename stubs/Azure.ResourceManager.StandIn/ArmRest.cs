// Stand-in helper for the Azure.ResourceManager.* stand-ins (packages not served): Azure Resource Manager REST calls through the ArmClient's own pipeline.
using System.Runtime.CompilerServices;
using System.Text.Json;

using Azure.Core;
using Azure.Core.Pipeline;

namespace Azure.ResourceManager.StandIn;

/// <summary>
/// Sends requests to the ArmClient's endpoint (its environment, so a test can point it at a local
/// listener) with the ArmClient's credential and retry pipeline, and reads the JSON answers.
/// </summary>
internal sealed class ArmRest : ArmResource
{
    public ArmRest(ArmClient client, ResourceIdentifier id) : base(client, id)
    {
    }

    /// <summary>The helper for the client that produced <paramref name="resource"/>.</summary>
    public static ArmRest For(ArmResource resource) => resource.GetCachedClient(client => new ArmRest(client, resource.Id));

    public ArmClient ArmClient => Client;

    public async Task<JsonElement> SendAsync(RequestMethod method, string path, string apiVersion, object? body, CancellationToken cancellationToken)
    {
        using var message = CreateMessage(method, path, apiVersion, body);
        await Pipeline.SendAsync(message, cancellationToken).ConfigureAwait(false);
        return Read(message);
    }

    public JsonElement Send(RequestMethod method, string path, string apiVersion, object? body, CancellationToken cancellationToken)
    {
        using var message = CreateMessage(method, path, apiVersion, body);
        Pipeline.Send(message, cancellationToken);
        return Read(message);
    }

    /// <summary>The items of a list answer ("value"), page after page ("nextLink").</summary>
    public async IAsyncEnumerable<JsonElement> ListAsync(string path, string apiVersion, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        string? next = null;
        do
        {
            using var message = CreateMessage(RequestMethod.Get, path, apiVersion, null);
            if (next != null)
            {
                message.Request.Uri.Reset(new Uri(next));
            }

            await Pipeline.SendAsync(message, cancellationToken).ConfigureAwait(false);
            var page = Read(message);
            foreach (var item in Items(page))
            {
                yield return item;
            }

            next = NextLink(page);
        }
        while (next != null);
    }

    public IEnumerable<JsonElement> List(string path, string apiVersion, CancellationToken cancellationToken)
    {
        string? next = null;
        do
        {
            using var message = CreateMessage(RequestMethod.Get, path, apiVersion, null);
            if (next != null)
            {
                message.Request.Uri.Reset(new Uri(next));
            }

            Pipeline.Send(message, cancellationToken);
            var page = Read(message);
            foreach (var item in Items(page))
            {
                yield return item;
            }

            next = NextLink(page);
        }
        while (next != null);
    }

    private static IEnumerable<JsonElement> Items(JsonElement page) =>
        page.ValueKind == JsonValueKind.Object && page.TryGetProperty("value", out var value) && value.ValueKind == JsonValueKind.Array
            ? value.EnumerateArray().ToList()
            : [];

    private static string? NextLink(JsonElement page) =>
        page.ValueKind == JsonValueKind.Object && page.TryGetProperty("nextLink", out var link) && link.ValueKind == JsonValueKind.String
            ? link.GetString()
            : null;

    private HttpMessage CreateMessage(RequestMethod method, string path, string apiVersion, object? body)
    {
        var message = Pipeline.CreateMessage();
        var request = message.Request;
        request.Method = method;
        var uri = new RequestUriBuilder();
        uri.Reset(Endpoint);
        uri.AppendPath(path, false);
        uri.AppendQuery("api-version", apiVersion, true);
        request.Uri = uri;
        request.Headers.Add("Accept", "application/json");
        if (body != null)
        {
            request.Headers.Add("Content-Type", "application/json");
            request.Content = RequestContent.Create(JsonSerializer.SerializeToUtf8Bytes(body));
        }

        return message;
    }

    private static JsonElement Read(HttpMessage message)
    {
        var response = message.Response;
        if (response.IsError)
        {
            throw new RequestFailedException(response);
        }

        var content = response.Content;
        return content == null || content.ToMemory().Length == 0
            ? default
            : JsonDocument.Parse(content.ToMemory()).RootElement.Clone();
    }
}

/// <summary>Reads the fields of an ARM resource's JSON.</summary>
internal static class Json
{
    public static JsonElement? Get(this JsonElement element, string path)
    {
        var current = element;
        foreach (var name in path.Split('.'))
        {
            if (current.ValueKind != JsonValueKind.Object || !current.TryGetProperty(name, out current) || current.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
        }

        return current;
    }

    public static string? Str(this JsonElement element, string path) =>
        element.Get(path) is { } value ? (value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText()) : null;

    public static bool? Bool(this JsonElement element, string path) =>
        element.Get(path) is { ValueKind: JsonValueKind.True or JsonValueKind.False } value ? value.GetBoolean() : null;

    public static long? Long(this JsonElement element, string path) =>
        element.Get(path) is { ValueKind: JsonValueKind.Number } value ? value.GetInt64() : null;

    public static int? Int(this JsonElement element, string path) =>
        element.Get(path) is { ValueKind: JsonValueKind.Number } value ? value.GetInt32() : null;

    public static DateTimeOffset? Date(this JsonElement element, string path) =>
        element.Str(path) is { } text && DateTimeOffset.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var date) ? date : null;

    public static IList<string> Strings(this JsonElement element, string path) =>
        element.Get(path) is { ValueKind: JsonValueKind.Array } value
            ? value.EnumerateArray().Where(v => v.ValueKind == JsonValueKind.String).Select(v => v.GetString()!).ToList()
            : [];

    public static ResourceIdentifier Id(this JsonElement element) => new(element.Str("id") ?? "/");
}
