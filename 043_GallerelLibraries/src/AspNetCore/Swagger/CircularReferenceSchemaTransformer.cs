/*
 * Schema transformer that recursively walks a schema's properties and records each schema id in a
 * set held by the instance while that schema is being walked. A schema whose id is already being
 * walked higher up has its properties cleared. A property whose schema id equals its parent's id
 * is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;


namespace Gallerel.Libraries.AspNetCore.Swagger;

public class CircularReferenceSchemaTransformer : IOpenApiSchemaTransformer
{
    private readonly HashSet<string> _visitedSchemas = [];

    public async Task TransformAsync(OpenApiSchema schema, OpenApiSchemaTransformerContext context, CancellationToken cancellationToken)
    {
        // Falls back to a fresh GUID, so the set always receives
        // a non-empty key.
        var schemaId = schema?.Id;

        if (string.IsNullOrEmpty(schemaId))
        {
            schemaId = Guid.NewGuid().ToString();
        }

        if (!_visitedSchemas.Add(schemaId))
        {
            schema.Properties?.Clear();
            return;
        }

        if (schema.Properties != null)
        {
            // Iterates over a copy so that properties can be removed during the loop.
            foreach (var kvp in schema.Properties.ToList())
            {
                var propertyName = kvp.Key;
                var propertySchema = kvp.Value;
                // Direct self-references are dropped before recursing, so a schema never descends
                // into itself.
                if (string.Equals(propertySchema.Id, schemaId, StringComparison.OrdinalIgnoreCase))
                {
                    schema.Properties.Remove(propertyName);
                    continue;
                }

                if (propertySchema is OpenApiSchema childSchema)
                {
                    await TransformAsync(childSchema, context, cancellationToken);
                }
            }
        }

        _visitedSchemas.Remove(schemaId);
    }
}
