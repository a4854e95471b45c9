/*
 * Copies XML documentation comments onto each OpenAPI operation as it is generated. TransformAsync
 * finds the reflected method behind the endpoint and looks it up in DocumentationCache under its
 * normalized documentation ID. It then applies the summary, description, remarks, parameter,
 * return and response comments found there. Next it walks the bound parameters that come from
 * properties of a container type and applies those properties' own comments.
 * UnwrapOpenApiParameter resolves the parameter objects that get edited, and examples become JSON
 * through JsonNodeParsingExtensions.Parse.
 */
namespace Microsoft.AspNetCore.OpenApi.Generated
{
    using global::Microsoft.OpenApi;

    /// <summary>
    /// Transformer for operations applying XML comments
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.OpenApi.SourceGenerators, Version=10.0.14.0, Culture=neutral, PublicKeyToken=adb9793829ddae60", "10.0.14.0")]
    internal class DocumentedOperationTransformer : global::Microsoft.AspNetCore.OpenApi.IOpenApiOperationTransformer
    {
        /// <summary>
        /// Applies transform from XML comments to document
        /// </summary>
        public global::System.Threading.Tasks.Task TransformAsync(global::Microsoft.OpenApi.OpenApiOperation operation, global::Microsoft.AspNetCore.OpenApi.OpenApiOperationTransformerContext context, global::System.Threading.CancellationToken cancellationToken)
        {
            System.Reflection.MethodInfo? method;

            // Controller actions carry their MethodInfo on the descriptor. Other endpoints are
            // searched for a MethodInfo in their metadata, where SingleOrDefault gives null for
            // none and throws for several.
            if (context.Description.ActionDescriptor is Microsoft.AspNetCore.Mvc.Controllers.ControllerActionDescriptor descriptor)
                method = descriptor.MethodInfo;
            else
                method = context.Description.ActionDescriptor.EndpointMetadata.OfType<System.Reflection.MethodInfo>().SingleOrDefault();

            // No Method
            if (method is null)
                return global::System.Threading.Tasks.Task.CompletedTask;

            // Without a cache entry for the method, only the property-based parameter pass below
            // runs.
            if (DocumentationCache.Cache.TryGetValue(DocumentationIdHelper.NormalizeDocId(DocumentationIdHelper.CreateDocumentationId(method)), out var source))
            {
                if (source.Summary is { } summary)
                {
                    operation.Summary = summary;
                }

                if (source.Description is { } description)
                {
                    operation.Description = description;
                }

                // Remarks are written after the description, so when both exist the operation
                // Description holds the remarks text.
                if (source.Remarks is { } remarks)
                {
                    operation.Description = remarks;
                }

                // Parameters Xml coments
                if (source.Parameters is { Count: > 0 })
                {
                    foreach (var parameterComment in source.Parameters)
                    {
                        var parameterInfo = method.GetParameters().SingleOrDefault(info => info.Name == parameterComment.Name);

                        // Comments are matched to operation parameters by exact name. A comment
                        // with no matching parameter is applied to the request body instead.
                        var parameter = operation.Parameters?.SingleOrDefault(parameter => parameter.Name == parameterComment.Name);

                        if (parameter is not null)
                        {
                            var resultSchema = UnwrapOpenApiParameter(parameter);

                            resultSchema.Description = parameterComment.Description;

                            if (parameterComment.Example is { } example)
                            {
                                resultSchema.Example = JsonNodeParsingExtensions.Parse(example);
                            }

                            resultSchema.Deprecated = parameterComment.Deprecated;
                        }
                        else if (operation.RequestBody is { } requestBody)
                        {
                            // Every unmatched parameter comment writes the request body, so when
                            // several do, the last one's description and example remain. The
                            // example is set on every media type.
                            requestBody.Description = parameterComment.Description;

                            if (parameterComment.Example is { } example)
                            {
                                if (requestBody.Content?.Values is { } mediaTypes)
                                {
                                    foreach (var example1 in mediaTypes)
                                    {
                                        example1.Example = JsonNodeParsingExtensions.Parse(example);
                                    }
                                }
                            }
                        }
                    }
                }

                // The XML comment for the return becomes ignored if not a single responses
                if (source.Returns is { } returns)
                {
                    // A return comment is applied only when there is exactly one response. With
                    // two or more it is not used, though the per-code response comments below can
                    // still set descriptions.
                    if (operation.Responses is { Count: 1 })
                    {
                        operation.Responses.First().Value.Description = returns;
                    }
                }

                // Responses Xml comments
                if (source.Responses is { Count: > 0 } && operation.Responses is { Count: > 0 })
                {
                    foreach (var response in operation.Responses)
                    {
                        // Responses are matched by status code string against their keys.
                        // SingleOrDefault throws if the same code is documented twice, and
                        // responses without a comment keep their description.
                        var responseComment = source.Responses.SingleOrDefault(xmlResponse => xmlResponse.Code == response.Key);

                        if (responseComment is not null)
                        {
                            response.Value.Description = responseComment.Description;
                        }
                    }
                }
            }

            // Parameter descriptions
            foreach (var parameterDescription in context.Description.ParameterDescriptions)
            {
                if (parameterDescription is not null && parameterDescription.ModelMetadata is { } metadata)
                {
                    // Only parameters bound from a property of a container type reach the lookup,
                    // which is keyed by that type and property name.
                    if (metadata.MetadataKind == Microsoft.AspNetCore.Mvc.ModelBinding.Metadata.ModelMetadataKind.Property)
                    {
                        if (metadata.ContainerType is { } type)
                        {
                            if (metadata.PropertyName is { } propertyName)
                            {
                                var documentationId = DocumentationIdHelper.CreateDocumentationId(type, propertyName);

                                if (DocumentationCache.Cache.TryGetValue(DocumentationIdHelper.NormalizeDocId(documentationId), out var propertyComment))
                                {
                                    var parameter = operation.Parameters?.SingleOrDefault(p => p.Name == metadata.Name);

                                    // Summary and the value comment are joined by a newline when
                                    // both are present; summary "Page number" and value "1-based"
                                    // give "Page number\n1-based". With an empty summary the value
                                    // alone is used.
                                    string? description = propertyComment.Summary;

                                    if (!string.IsNullOrEmpty(description) && !string.IsNullOrEmpty(propertyComment.Value))
                                    {
                                        description = $"{description}\n{propertyComment.Value}";
                                    }
                                    else if (string.IsNullOrEmpty(description))
                                    {
                                        description = propertyComment.Value;
                                    }

                                    // A property absent from operation.Parameters is applied to
                                    // the request body, which gets the description and the first
                                    // example on every media type. If there is no request body,
                                    // nothing is applied.
                                    if (parameter is null)
                                    {
                                        if (operation.RequestBody is not null)
                                        {
                                            operation.RequestBody.Description = description;

                                            if (propertyComment.Examples?.FirstOrDefault() is { } example)
                                            {
                                                if (operation.RequestBody.Content?.Values is { } mediaTypes)
                                                {
                                                    var exampleNode = JsonNodeParsingExtensions.Parse(example);

                                                    foreach (var exampleValue in mediaTypes)
                                                    {
                                                        exampleValue.Example = exampleNode;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The unwrapped parameter gets the description and, when
                                        // present, the first example parsed to JSON.
                                        var resultSchema = UnwrapOpenApiParameter(parameter);

                                        if (resultSchema is not null)
                                        {
                                            resultSchema.Description = description;

                                            if (propertyComment.Examples?.FirstOrDefault() is { } example)
                                            {
                                                resultSchema.Example = JsonNodeParsingExtensions.Parse(example);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return global::System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Returns the parameter itself or the Target of a reference. A reference whose target is
        /// not an OpenApiParameter, or any other IOpenApiParameter type, raises
        /// InvalidOperationException, which escapes TransformAsync.
        /// </summary>
        private static Microsoft.OpenApi.OpenApiParameter UnwrapOpenApiParameter(Microsoft.OpenApi.IOpenApiParameter sourceParameter)
        {
            if (sourceParameter is Microsoft.OpenApi.OpenApiParameterReference openApiParameterReference)
            {
                if (openApiParameterReference.Target is Microsoft.OpenApi.OpenApiParameter openApiParameter)
                {
                    return openApiParameter;
                }

                throw new global::System.InvalidOperationException("The input schema must be an OpenApiParameter or OpenApiParameterReference.");
            }
            else if (sourceParameter is Microsoft.OpenApi.OpenApiParameter openApiParameter)
            {
                return openApiParameter;
            }

            throw new global::System.InvalidOperationException("The input schema must be an OpenApiParameter or OpenApiParameterReference.");
        }
    }
}
