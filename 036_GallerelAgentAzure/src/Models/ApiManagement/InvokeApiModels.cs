namespace Gallerel.Agent.Azure.Models.ApiManagement;

/// <summary>
/// Request data structure for invoking Azure API Management operations.
/// Contains all parameters needed to construct and execute HTTP requests through APIM.
/// </summary>
public class InvokeApiRequestData
{
    /// <summary>
    /// Gets or sets the name of the API operation to invoke.
    /// </summary>
    public string? OperationName { get; set; }

    /// <summary>
    /// Gets or sets the API Product name (used for subscription lookup).
    /// </summary>
    public string? ApiProductName { get; set; }

    /// <summary>
    /// Gets or sets the complete URL for the request.
    /// </summary>
    public string FullRequestUrl { get; set; } = null!;

    /// <summary>
    /// Gets or sets the HTTP method to use.
    /// </summary>
    public string HttpMethod { get; set; } = null!;

    /// <summary>
    /// Gets or sets the collection of query string parameters.
    /// </summary>
    public List<InvokeApiQueryParameter>? QueryParameter { get; set; }

    /// <summary>
    /// Gets or sets the collection of HTTP headers.
    /// </summary>
    public List<InvokeApiHeader>? Headers { get; set; }

    /// <summary>
    /// Gets or sets the collection of template parameters.
    /// </summary>
    public List<InvokeApiTemplateParameter>? TemplateParameters { get; set; }

    /// <summary>
    /// Gets or sets the request body content.
    /// </summary>
    public string? Body { get; set; }
}

/// <summary>
/// Represents a query string parameter for API Management requests.
/// </summary>
public class InvokeApiQueryParameter
{
    /// <summary>
    /// Gets or sets the parameter name.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the parameter value.
    /// </summary>
    public string? Value { get; set; }
}

/// <summary>
/// Represents an HTTP header for API Management requests.
/// </summary>
public class InvokeApiHeader
{
    /// <summary>
    /// Gets or sets the header name.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the header value.
    /// </summary>
    public string? Value { get; set; }
}

/// <summary>
/// Represents a template parameter for API Management requests.
/// </summary>
public class InvokeApiTemplateParameter
{
    /// <summary>
    /// Gets or sets the parameter name.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the default value for the parameter.
    /// </summary>
    public string? DefaultValue { get; set; }

    /// <summary>
    /// Gets or sets the parameter type (e.g., "string", "integer").
    /// </summary>
    public string? Type { get; set; }

    /// <summary>
    /// Gets or sets the parameter description.
    /// </summary>
    public string? Description { get; set; }
}
