using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;

namespace Gallerel.Libraries.AspNetCore.Swagger;

/// <summary>
///     Removes circular references from schemas when generating OpenAPI documents.
///     Specifically designed for handling List&lt;string&gt; which can have self-referencing
///     ItemsPropertyName and ItemObjectPath which break Scalar UI rendering.
/// </summary>
public class CircularReferenceSchemaTransformer : IOpenApiSchemaTransformer
{
    /// <summary>
    /// Holds the ids of the schemas being walked, so a schema met again inside itself has its
    /// properties cleared.
    /// </summary>
    private readonly HashSet<string> _visitedSchemas = new();

    /// <summary>
    ///     Transforms the OpenAPI schema to remove circular references.
    /// </summary>
    /// <param name="schema">The schema to transform.</param>
    /// <param name="context">The transformation context containing information about the schema.</param>
    /// <param name="cancellationToken">A token to cancel the operation if needed.</param>
    public async Task TransformAsync(OpenApiSchema schema, OpenApiSchemaTransformerContext context, CancellationToken cancellationToken)
    {
        // Remove properties that create self-references
        var schemaId = schema?.Id;

        if (string.IsNullOrEmpty(schemaId))
        {
            // Without an id, a random one ensures the schema is treated as unseen and never
            // matched against a child.
            schemaId = Guid.NewGuid().ToString();
        }

        // A repeat visit means the schema was reached again through nesting, so its properties are
        // dropped to break the cycle.
        if (!_visitedSchemas.Add(schemaId)) // Add returns false if item already exists
        {
            // If we've seen this schema before, remove problematic self-referencing properties
            schema.Properties?.Clear();
            return;
        }

        // For schemas with self-referential properties, remove them
        if (schema.Properties != null)
        {
            // Iterates over a copy because properties are removed from the dictionary inside the
            // loop.
            foreach (var property in schema.Properties.ToList())
            {
                var propertyKey = property.Key;
                var propertyValue = property.Value;

                // Check if property schema references itself
                if (string.Equals(propertyValue.Id, schemaId, StringComparison.OrdinalIgnoreCase))
                {
                    // A property whose schema id equals its parent's id would recurse forever in
                    // the UI, so it is removed.
                    schema.Properties.Remove(propertyKey);
                }
                else
                {
                    // Recursion shares the visited set, so each nested schema is processed once
                    // before any repeat is cleared.
                    if (propertyValue is OpenApiSchema childSchema)
                    {
                        await TransformAsync(childSchema, context, cancellationToken);
                    }
                }
            }
        }

        _visitedSchemas.Remove(schemaId);
    }
}
