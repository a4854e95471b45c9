/*
 * Copies XML documentation comments onto JSON schemas as they are generated. A schema first gets
 * its type's summary and first example. When the schema also belongs to a property, the property's
 * comment is applied next and replaces the type-level text. Schemas with a non-empty x-schema-id
 * instead receive the property text as metadata entries.
 */
namespace Microsoft.AspNetCore.OpenApi.Generated
{
    using global::Microsoft.OpenApi;
    using global::System.Text.Json.Nodes;


    /// <summary>
    /// Transformer for schemas applying XML comments
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.OpenApi.SourceGenerators, Version=10.0.14.0, Culture=neutral, PublicKeyToken=adb9793829ddae60", "10.0.14.0")]
    internal class DocumentedSchemaTransformer : global::Microsoft.AspNetCore.OpenApi.IOpenApiSchemaTransformer
    {
        /// <summary>
        /// Applies transform from XML comments to document
        /// </summary>
        public global::System.Threading.Tasks.Task TransformAsync(global::Microsoft.OpenApi.OpenApiSchema schema, global::Microsoft.AspNetCore.OpenApi.OpenApiSchemaTransformerContext context, global::System.Threading.CancellationToken cancellationToken)
        {
            // A type with a cache entry always overwrites schema.Description with its summary,
            // even when that summary is null. Only its first example is used.
            if (DocumentationCache.Cache.TryGetValue(DocumentationIdHelper.NormalizeDocId(DocumentationIdHelper.CreateDocumentationId(context.JsonTypeInfo.Type)), out var source))
            {
                schema.Description = source.Summary;

                if (source.Examples?.FirstOrDefault() is { } example)
                {
                    schema.Examples = [JsonNodeParsingExtensions.Parse(example)];
                }
            }

            if (context.JsonPropertyInfo is not null)
            {
                // Properties whose attribute provider is not a PropertyInfo get no property-level
                // comment.
                var propertyInfo = context.JsonPropertyInfo.AttributeProvider as System.Reflection.PropertyInfo;

                if (propertyInfo is not null && DocumentationCache.Cache.TryGetValue(DocumentationIdHelper.NormalizeDocId(DocumentationIdHelper.CreateDocumentationId(propertyInfo)), out var propertyComment))
                {
                    // Summary and value are merged as in the operation transformer: joined by a
                    // newline when both exist, and the value alone when the summary is empty.
                    string? description = propertyComment.Summary;

                    if (!string.IsNullOrEmpty(description) && !string.IsNullOrEmpty(propertyComment.Value))
                    {
                        description = $"{description}\n{propertyComment.Value}";
                    }
                    else if (string.IsNullOrEmpty(description))
                    {
                        description = propertyComment.Value;
                    }

                    // Check if the schema has an x-schema-id (indicating it uses $ref for recursive types)
                    var hasSchemaId = schema.Metadata?.TryGetValue("x-schema-id", out var schemaIdValue) == true &&
                                      !string.IsNullOrEmpty(schemaIdValue as string);

                    // A null Metadata, or an x-schema-id that is not a non-empty string, counts as
                    // no schema id. In the else branch Metadata is therefore non-null, which is
                    // what the null-forgiving operator relies on.
                    if (!hasSchemaId)
                    {
                        // Apply description directly to this schema
                        schema.Description = description;

                        if (propertyComment.Examples?.FirstOrDefault() is { } example)
                        {
                            schema.Examples = [JsonNodeParsingExtensions.Parse(example)];
                        }
                    }
                    else
                    {
                        // Store metadata for the referenced schema since $ref doesn't support siblings
                        if (!string.IsNullOrEmpty(description))
                        {
                            // The description key is written only for non-empty text, while the
                            // example key is written whenever an example exists.
                            schema.Metadata!["x-ref-description"] = description;
                        }
                        // Store example for the referenced schema
                        if (propertyComment.Examples?.FirstOrDefault() is { } example)
                        {
                            schema.Metadata!["x-ref-example"] = JsonNodeParsingExtensions.Parse(example);
                        }
                    }
                }
            }

            return global::System.Threading.Tasks.Task.CompletedTask;
        }
    }

}
