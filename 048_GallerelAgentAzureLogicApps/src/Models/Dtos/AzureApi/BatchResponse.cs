using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;

/// <summary>
/// Represents the BatchResponse.
/// </summary>
public class BatchResponse
{
    /// <summary>
    /// Gets or sets the Name.
    /// </summary>
    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the HttpStatusCode.
    /// </summary>
    [JsonPropertyName("httpStatusCode")]
    public int HttpStatusCode { get; set; }

    /// <summary>
    /// Gets or sets the Headers.
    /// </summary>
    [JsonPropertyName("headers")]
    public object Headers { get; set; }

    /// <summary>
    /// Gets or sets the ContentLength.
    /// </summary>
    [JsonPropertyName("contentLength")]
    public int ContentLength { get; set; }

    /// <summary>
    /// Gets or sets the Content.
    /// </summary>
    [JsonPropertyName("content")]
    public BatchContent Content { get; set; }
}

/// <summary>
/// Represents the BatchResponsesList.
/// </summary>
public class BatchResponsesList
{
    /// <summary>
    /// Gets or sets the Responses.
    /// </summary>
    [JsonPropertyName("responses")]
    public List<BatchResponse> Responses { get; set; }
}

/// <summary>
/// Represents the BatchContent.
/// </summary>
public class BatchContent
{
    /// <summary>
    /// Gets or sets the Code.
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// Gets or sets the Message.
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// Gets or sets the Target.
    /// </summary>
    public object Target { get; set; }

    /// <summary>
    /// Gets or sets the Details.
    /// </summary>
    public List<Detail> Details { get; set; }

    /// <summary>
    /// Gets or sets the Innererror.
    /// </summary>
    public object Innererror { get; set; }
}

/// <summary>
/// Represents the Detail.
/// </summary>
public class Detail
{
    /// <summary>
    /// Gets or sets the Message.
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// Gets or sets the Code.
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// Gets or sets the Errorentity.
    /// </summary>
    public Errorentity ErrorEntity { get; set; }
}

/// <summary>
/// Represents the Errorentity;
/// </summary>
public class Errorentity
{
    /// <summary>
    /// Gets or sets the Code.
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// Gets or sets the Message.
    /// </summary>
    public string Message { get; set; }
}
