#nullable enable annotations
namespace Microsoft.AspNetCore.OpenApi.Generated;

using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.OpenApi;

/// <summary>
/// Provides methods to transform OpenApiSchema instances by extracting XML documentation.
/// </summary>
[GeneratedCode("Microsoft.AspNetCore.OpenApi.SourceGenerators, Version=10.0.14.0, Culture=neutral, PublicKeyToken=adb9793829ddae60", "10.0.14.0")]
internal class XmlDocSchemaTransformer : IOpenApiSchemaTransformer
{
    public Task TransformAsync(OpenApiSchema schema, OpenApiSchemaTransformerContext context, CancellationToken cancellationToken)
    {
        if (DocumentationCache.Cache.TryGetValue(DocumentationIdHelper.NormalizeDocId(DocumentationIdHelper.CreateDocumentationId(context.JsonTypeInfo.Type)), out var typeComment))
        {
            schema.Description = typeComment.Summary;
            if (typeComment.Examples?.FirstOrDefault() is { } exJson)
            {
                schema.Examples = [JsonNodeExtensions.Parse(exJson)];
            }
        }

        if (context.JsonPropertyInfo?.AttributeProvider is PropertyInfo property && DocumentationCache.Cache.TryGetValue(DocumentationIdHelper.NormalizeDocId(DocumentationIdHelper.CreateDocumentationId(property)), out var propertyComment))
        {
            var description = propertyComment.Summary;
            if (!string.IsNullOrEmpty(description) && !string.IsNullOrEmpty(propertyComment.Value))
            {
                // Separate <summary> and <value> XML docs with a line break
                description += "\n" + propertyComment.Value;
            }
            else if (string.IsNullOrEmpty(description))
            {
                // If there is no <summary> doc present, add <value> XML doc instead.
                description = propertyComment.Value;
            }

            if (schema.Metadata == null || !schema.Metadata.TryGetValue("x-schema-id", out var value) || string.IsNullOrEmpty(value as string))
            {
                schema.Description = description;
                if (propertyComment.Examples?.FirstOrDefault() is { } exJson)
                {
                    schema.Examples = [JsonNodeExtensions.Parse(exJson)];
                }
            }
            else if (context.JsonPropertyInfo != null)
            {
                // For referenced schemas, preserve metadata for transformation after the reference is resolved
                if (!string.IsNullOrEmpty(description))
                    schema.Metadata["x-ref-description"] = description;

                if (propertyComment.Examples?.FirstOrDefault() is { } exJson)
                    schema.Metadata["x-ref-example"] = JsonNodeExtensions.Parse(exJson);
            }
        }

        return Task.CompletedTask;
    }
}
