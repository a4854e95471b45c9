namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
/// <summary>
/// Represents the AzureApiBatchRequest.
/// </summary>
public class AzureApiBatchRequest
{
    /// <summary>
    /// Gets or sets the Requests.
    /// </summary>
    public List<Request> requests { get; set; }
}

/// <summary>
/// Represents the Request.
/// </summary>
public class Request
{
    /// <summary>
    /// Gets or sets the Content.
    /// </summary>
    public Content content { get; set; }
    /// <summary>
    /// Gets or sets the HttpMethod.
    /// </summary>
    public string httpMethod { get; set; }
    /// <summary>
    /// Gets or sets the Name.
    /// </summary>
    public string name { get; set; }
    /// <summary>
    /// Gets or sets the Url.
    /// </summary>
    public string url { get; set; }
}

/// <summary>
/// Represents the Content.
/// </summary>
public class Content
{
    /// <summary>
    /// Gets or sets the Subscriptions.
    /// </summary>
    public List<string> subscriptions { get; set; }
    /// <summary>
    /// Gets or sets the Query.
    /// </summary>
    public string query { get; set; }
    /// <summary>
    /// Gets or sets the Options.
    /// </summary>
    public ContentOptions options { get; set; }
}

/// <summary>
/// Represents the Options.
/// </summary>
public class ContentOptions
{
    /// <summary>
    /// Gets or sets the Top.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("$top")]
    public int top { get; set; }
    /// <summary>
    /// Gets or sets the Dataset.
    /// </summary>
    public string dataset { get; set; }
}
