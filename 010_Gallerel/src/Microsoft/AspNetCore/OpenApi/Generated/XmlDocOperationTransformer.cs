#nullable enable annotations
namespace Microsoft.AspNetCore.OpenApi.Generated;

using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.OpenApi;

/// <summary>
/// Provides methods to transform OpenApiOperation instances by extracting XML documentation.
/// </summary>
[GeneratedCode("Microsoft.AspNetCore.OpenApi.SourceGenerators, Version=10.0.14.0, Culture=neutral, PublicKeyToken=adb9793829ddae60", "10.0.14.0")]
internal class XmlDocOperationTransformer : IOpenApiOperationTransformer
{
    public Task TransformAsync(OpenApiOperation operation, OpenApiOperationTransformerContext context, CancellationToken cancellationToken)
    {
        MethodInfo? methodInfo = (context.Description.ActionDescriptor as ControllerActionDescriptor)?.MethodInfo ??
            context.Description.ActionDescriptor.EndpointMetadata.OfType<MethodInfo>().SingleOrDefault();

        if (methodInfo is null)
        {
            return Task.CompletedTask;
        }

        if (DocumentationCache.Cache.TryGetValue(DocumentationIdHelper.NormalizeDocId(DocumentationIdHelper.CreateDocumentationId(methodInfo)), out var methodComment))
        {
            // Apply method comments to the operation.
            if (methodComment.Summary is { } summary)
            {
                operation.Summary = summary;
            }
            if (methodComment.Description is { } description)
            {
                operation.Description = description;
            }
            if (methodComment.Remarks is { } remarks)
            {
                operation.Description = remarks;
            }


            // Apply parameter comments to the operation.
            if (methodComment.Parameters is { Count: > 0 } parameterComments)
            {
                foreach (var parameterComment in parameterComments)
                {
                    var parameterInfo = methodInfo.GetParameters().SingleOrDefault(info => info.Name == parameterComment.Name);
                    var operationParameter = operation.Parameters?.SingleOrDefault(parameter => parameter.Name == parameterComment.Name);
                    if (operationParameter is not null)
                    {
                        var parameter = XmlDocOperationTransformer.ResolveParameterReference(operationParameter);
                        parameter.Description = parameterComment.Description;
                        if (parameterComment.Example is { } example)
                        {
                            parameter.Example = JsonNodeExtensions.Parse(example);
                        }
                        parameter.Deprecated = parameterComment.Deprecated;
                    }
                    else
                    {
                        if (operation.RequestBody is { } requestBody)
                        {
                            requestBody.Description = parameterComment.Description;
                            if (parameterComment.Example is { } exampleJson)
                            {
                                var mediaTypes = requestBody?.Content?.Values ?? [];
                                foreach (var mediaType in mediaTypes)
                                {
                                    mediaType.Example = JsonNodeExtensions.Parse(exampleJson);
                                };
                            }
                        }
                    }
                }
            }

            if (methodComment.Returns is { } returns)
            {
                // Only apply returns comments when there is exactly one response defined.
                if (operation.Responses?.Count == 1)
                {
                    operation.Responses.First().Value.Description = returns;
                }
            }

            if (methodComment.Responses is { Count: > 0 } responseComments)
            {
                if (operation.Responses is { Count: > 0 } responses)
                {
                    foreach (var response in responses)
                    {
                        if (responseComments.SingleOrDefault(xmlResponse => xmlResponse.Code == response.Key) is { } xmlResponse)
                        {
                            response.Value.Description = xmlResponse.Description;
                        }
                    }
                }
            }
        }

        foreach (var parameterDescription in context.Description.ParameterDescriptions)
        {
            // Extract XML docs of type-level properties and apply them to path and querystring parameters in OpenAPI schema.
            if (parameterDescription.ModelMetadata is
            {
                MetadataKind: Microsoft.AspNetCore.Mvc.ModelBinding.Metadata.ModelMetadataKind.Property,
                ContainerType: { } containerType,
                PropertyName: { } propertyName
            })
            {
                var xmlDocId = DocumentationIdHelper.CreateDocumentationId(containerType, propertyName);

                if (DocumentationCache.Cache.TryGetValue(DocumentationIdHelper.NormalizeDocId(xmlDocId), out var propertyComment))
                {
                    var operationParameter = operation.Parameters?.SingleOrDefault(p => p.Name == parameterDescription.ModelMetadata.Name);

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

                    if (operationParameter is null)
                    {
                        // Apply description and example from type-level property to the request body content if it exists.
                        if (operation.RequestBody is not null)
                        {
                            operation.RequestBody.Description = description;
                            if (propertyComment.Examples?.FirstOrDefault() is { } exJson)
                            {
                                var mediaTypes = operation.RequestBody?.Content?.Values ?? [];
                                var exampleNode = JsonNodeExtensions.Parse(exJson);
                                foreach (var mediaType in mediaTypes)
                                {
                                    mediaType.Example = exampleNode;
                                };
                            }
                        }
                    }
                    else
                    {
                        // Apply description and example from type-level property to path and querystring parameters.
                        var parameter = operationParameter is { } opParam ? XmlDocOperationTransformer.ResolveParameterReference(opParam) : null;

                        if (parameter is not null)
                        {
                            parameter.Description = description;
                            if (propertyComment.Examples?.FirstOrDefault() is { } exampleJson)
                            {
                                parameter.Example = JsonNodeExtensions.Parse(exampleJson);
                            }
                        }
                    }
                }
            }
        }

        return Task.CompletedTask;
    }

    private static OpenApiParameter ResolveParameterReference(IOpenApiParameter sourceParameter)
    {
        if (sourceParameter is OpenApiParameterReference parameterReference)
        {
            if (parameterReference.Target is OpenApiParameter result)
            {
                return result;
            }

            throw new InvalidOperationException("The input schema must be an OpenApiParameter or OpenApiParameterReference.");
        }
        else if (sourceParameter is OpenApiParameter parameter)
        {
            return parameter;
        }
        throw new InvalidOperationException("The input schema must be an OpenApiParameter or OpenApiParameterReference.");
    }

}
