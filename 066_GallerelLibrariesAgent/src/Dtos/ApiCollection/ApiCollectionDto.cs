using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.Dtos.ApiCollection;

/// <summary>
/// Standard för ett collection + json object på : https://datatracker.ietf.org/doc/html/draft-kelly-json-hal-08
/// </summary>
[ExcludeFromCodeCoverage]
public class ApiCollectionDto
{
    [JsonPropertyName("Collection")]
    public CollectionDto Collection { get; set; }

    /// <summary>
    ///     Put the Object in the collections Items if the object is Generic, cast it to a List<object>. 
    ///     If it is not generic it is a single item and should be put as such in the API response.
    /// </summary>
    public T ToObject<T>()
    {
        return ToObject<T>(out _);
    }


    /// <summary>
    ///     Put the Object in the collections Items if the object is Generic, cast it to a List<object>.
    ///     If it is not generic it is a single item and should be put as such in the API response.
    /// </summary>
    public T ToObject<T>(out PaginationDto pagination)
    {
        // Any generic T, such as List<X>, takes every item's Data; a non-generic T takes exactly
        // one item.
        Type itemType = typeof(T);
        if (itemType.IsGenericType)
        {
            List<object> itemList = [];

            // A null Items list gives an empty list on this generic path.
            Collection.Items?.ForEach(x => itemList.Add(x.Data));
            pagination = Collection.Pagination;
            // Data arrives as untyped objects, often JsonElement, so a serialize and deserialize
            // round trip converts it to T.
            var itemListJson = JsonSerializer.Serialize(itemList);
            var itemListAsType = JsonSerializer.Deserialize<T>(itemListJson);

            return itemListAsType;
        }

        // Zero items or more than one item for a non-generic T fall through to default rather than
        // picking one.
        if (Collection.Items != null && Collection.Items.Count == 1)
        {
            pagination = Collection.Pagination;
            var item = JsonSerializer.Serialize(Collection.Items.First().Data);
            var itemAsType = JsonSerializer.Deserialize<T>(item);

            return itemAsType;
        }

        // Pagination is always assigned, even when no item is returned.
        pagination = Collection.Pagination;

        return default;
    }

    /// <summary>
    /// Returns false when there is not exactly one item, because default(bool) is false.
    /// </summary>
    public bool ToBoolean()
    {
        return ToObject<bool>(out _);
    }
}

/// <summary>
/// Collection envelope: items, links, queries, template, pagination and error.
/// </summary>
public class CollectionDto
{
    public CollectionDto()
    {
    }

    public CollectionDto(string version, Uri href)
    {
        Version = version;
        Href = href;
    }

    public CollectionDto(string version, Uri href, List<ItemDto> items, List<LinkDto> links, List<object> queries,
        TemplateDto template, PaginationDto pagination, ErrorDto error)
    {
        Version = version;
        Href = href;
        Items = items;
        Links = links;
        Queries = queries;
        Template = template;
        Pagination = pagination;
        Error = error;
    }

    [JsonPropertyName("Version")]
    public string Version { get; set; }

    [JsonPropertyName("Href")]
    public Uri Href { get; set; }

    [JsonPropertyName("Items")]
    public List<ItemDto> Items { get; set; }


    [JsonPropertyName("Links")]
    public List<LinkDto> Links { get; set; }


    [JsonPropertyName("Queries")]
    public List<object> Queries { get; set; }


    [JsonPropertyName("Template")]
    public TemplateDto Template { get; set; }


    [JsonPropertyName("Pagination")]
    public PaginationDto Pagination { get; set; }


    [JsonPropertyName("Error")]
    public ErrorDto Error { get; set; }
}

public class ErrorDto
{
    /// <summary>
    ///     Error title
    /// </summary>
    [JsonPropertyName("Title")]
    public string Title { get; set; }


    /// <summary>
    ///     Error code.
    ///     For OpenAPI 3.1.0 Errors a URL to a website documenting the error code is preferred
    /// </summary>
    [JsonPropertyName("Code")]
    public string Code { get; set; }

    /// <summary>
    ///     Error message.
    ///     A description of what went wrong in a human readable format such as English.
    /// </summary>
    [JsonPropertyName("Message")]
    public string Message { get; set; }

    public override string ToString()
    {
        var separator = "\r\n";

        return ToString(separator);
    }

    /// <summary>
    /// Only non-blank fields are written, joined by the separator. With Code "E1" and Message "x":
    /// "Code: E1" + separator + "Message: x".
    /// </summary>
    public string ToString(string separator)
    {
        StringBuilder sb = new();

        if (!string.IsNullOrWhiteSpace(Code))
        {
            sb.Append($"Code: {Code}");
        }

        if (!string.IsNullOrWhiteSpace(Title))
        {
            if (sb.Length > 0)
            {
                sb.Append(separator);
            }

            sb.Append($"Title: {Title}");
        }

        if (!string.IsNullOrWhiteSpace(Message))
        {
            if (sb.Length > 0)
            {
                sb.Append(separator);
            }

            sb.Append($"Message: {Message}");
        }

        if (sb.Length > 0)
        {
            return sb.ToString();
        }

        // When all three fields are blank, every label is still shown with an empty value.
        return $"Code: {separator}Title: {separator}Message: ";
    }
}

public class ItemDto
{
    [JsonPropertyName("Href")]
    public Uri Href { get; set; }

    [JsonPropertyName("Data")]
    public object Data { get; set; }

    [JsonPropertyName("Links")]
    public List<LinkDto> Links { get; set; }
}

public class LinkDto
{
    [JsonPropertyName("Href")]
    public Uri Href { get; set; }

    [JsonPropertyName("Rel")]
    public string Rel { get; set; }

    [JsonPropertyName("Name")]
    public string Name { get; set; }
}

/// <summary>
/// There is no parameterless constructor, so deserialization has to bind through this constructor's
/// parameter names.
/// </summary>
public class PaginationDto
{
    public PaginationDto(long totalNumberOfItemsAvailable, int page, int numberOfItems)
    {
        TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable;
        Page = page;
        NumberOfItems = numberOfItems;
    }

    [JsonPropertyName("TotalNumberOfItemsAvailable")]
    public long TotalNumberOfItemsAvailable { get; set; }

    [JsonPropertyName("Page")]
    public int Page { get; set; }

    [JsonPropertyName("NumberOfItems")]
    public int NumberOfItems { get; set; }
}

public class RemoteConfigurationDto
{
    public string Schema { get; set; }

    public string Settings { get; set; }
}

public class TemplateDto
{
    /// <summary>
    /// The lowercase name "data" is serialized as it stands, unlike the PascalCase names of the
    /// other properties.
    /// </summary>
    [JsonPropertyName("data")]
    public List<object> data { get; set; }
}
