namespace Gallerel.Libraries.AspNetCore.Swagger;

using System.Reflection;
using System.Text.Json.Nodes;

using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;

using Swashbuckle.AspNetCore.SwaggerGen;

/// <summary>
/// Documents an action whose request body is a raw JSON document.
/// </summary>
/// <remarks>
/// Both document engines are served: Swashbuckle through <see cref="RawJsonRequestBodyOperationFilter"/>
/// and the Microsoft OpenAPI pipeline through <see cref="RawJsonRequestBodyOperationTransformer"/>.
/// Both only change an operation when this attribute is present, and document the request body as
/// <c>application/json</c>.
/// </remarks>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public sealed class RawJsonRequestBodyAttribute : Attribute
{
    /// <summary>
    /// A description of the request body shown by the Swagger UI and Scalar.
    /// </summary>
    public string Description { get; set; } = "The raw JSON document.";
}

/// <summary>
/// Builds the example document shown for a raw JSON request body.
/// </summary>
internal static class RawJsonRequestBodyExample
{
    /// <summary>
    /// Creates the example shown for a raw JSON request body.
    /// </summary>
    public static JsonObject Create() => new()
    {
        ["Environment"] = "Development",
        ["Version"] = "1.0.0",
        ["Settings"] = new JsonObject
        {
            ["ExampleSetting"] = "Value",
            ["ExampleNumber"] = 42
        }
    };
}

/// <summary>
/// Swashbuckle operation filter that documents a raw JSON request body on actions annotated with
/// <see cref="RawJsonRequestBodyAttribute"/>.
/// </summary>
public class RawJsonRequestBodyOperationFilter : IOperationFilter
{
    /// <inheritdoc />
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // The filter only knows the method; an action without its MethodInfo is left as the engine
        // described it.
        RawJsonRequestBodyAttribute? attribute = context.MethodInfo?.GetCustomAttribute<RawJsonRequestBodyAttribute>();

        if (attribute == null)
        {
            return;
        }

        // The whole request body is replaced, so any body the engine inferred from parameters is
        // dropped; each call gets a fresh example object, not a shared node.
        operation.RequestBody = new OpenApiRequestBody
        {
            Required = true,
            Description = attribute.Description,
            Content = new Dictionary<string, OpenApiMediaType>
            {
                ["application/json"] = new OpenApiMediaType
                {
                    Example = RawJsonRequestBodyExample.Create()
                }
            }
        };
    }
}

/// <summary>
/// The Microsoft OpenAPI pipeline's twin of <see cref="RawJsonRequestBodyOperationFilter"/>.
/// </summary>
public sealed class RawJsonRequestBodyOperationTransformer : IOpenApiOperationTransformer
{
    /// <inheritdoc />
    public Task TransformAsync(OpenApiOperation operation, OpenApiOperationTransformerContext context, CancellationToken cancellationToken)
    {
        // Only controller actions carry a MethodInfo; minimal API endpoints fall out here and keep
        // their generated body.
        MethodInfo? methodInfo = (context.Description.ActionDescriptor as ControllerActionDescriptor)?.MethodInfo;
        RawJsonRequestBodyAttribute? attribute = methodInfo?.GetCustomAttribute<RawJsonRequestBodyAttribute>();

        if (attribute == null)
        {
            return Task.CompletedTask;
        }

        // Mirrors the Swashbuckle filter so both engines publish the same body, description and
        // example; a change to one needs the same change to the other.
        operation.RequestBody = new OpenApiRequestBody
        {
            Required = true,
            Description = attribute.Description,
            Content = new Dictionary<string, OpenApiMediaType>
            {
                ["application/json"] = new OpenApiMediaType
                {
                    Example = RawJsonRequestBodyExample.Create()
                }
            }
        };

        return Task.CompletedTask;
    }
}
