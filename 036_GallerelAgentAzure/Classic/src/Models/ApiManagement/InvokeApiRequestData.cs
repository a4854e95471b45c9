using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.ApiManagement;

/// <summary>
/// Represents request data for invoking an API through API Management.
/// </summary>
public class InvokeApiRequestData
{
    /// <summary>
    /// Gets or sets the operation name.
    /// </summary>
    public string OperationName { get; set; }

    /// <summary>
    /// Gets or sets the API product name.
    /// </summary>
    public string ApiProductName { get; set; }

    /// <summary>
    /// Gets or sets the full request URL.
    /// </summary>
    public string FullRequestUrl { get; set; }

    /// <summary>
    /// Gets or sets the HTTP method.
    /// </summary>
    public string HttpMethod { get; set; }

    /// <summary>
    /// Gets or sets the query parameters.
    /// </summary>
    public List<InvokeApiQueryParameter> QueryParameter { get; set; }

    /// <summary>
    /// Gets or sets the headers.
    /// </summary>
    public List<InvokeApiHeader> Headers { get; set; }

    /// <summary>
    /// Gets or sets the template parameters.
    /// </summary>
    public List<InvokeApiTemplateParameter> TemplateParameters { get; set; }

    /// <summary>
    /// Gets or sets the body.
    /// </summary>
    public string Body { get; set; }
}

/// <summary>
/// Represents a query parameter for API invocation.
/// </summary>
public class InvokeApiQueryParameter
{
    /// <summary>
    /// Gets or sets the parameter name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the parameter value.
    /// </summary>
    public string Value { get; set; }
}

/// <summary>
/// Represents a header for API invocation.
/// </summary>
public class InvokeApiHeader
{
    /// <summary>
    /// Gets or sets the header name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the header value.
    /// </summary>
    public string Value { get; set; }
}

/// <summary>
/// Represents a template parameter for API invocation.
/// </summary>
public class InvokeApiTemplateParameter
{
    /// <summary>
    /// Gets or sets the parameter name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the default value.
    /// </summary>
    public string DefaultValue { get; set; }

    /// <summary>
    /// Gets or sets the parameter type.
    /// </summary>
    public string Type { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    public string Description { get; set; }
}
