/*
 * Rewrites the response schemas Swashbuckle produced for an operation so that they show the
 * concrete envelope each payload travels in. Apply walks the action's supported response types and
 * uses ReturnsApiCollection to decide whether ordinary slots qualify. For every slot that already
 * has content, it swaps the schema of each media type. EnvelopeFor turns a payload type into a
 * named definition: ElementType picks the item type, Resolve fetches the stored Collection, Item
 * and ApiCollection definitions, and CopyWith rebuilds each of them with one property replaced.
 * The schema repository is the shared state, so later operations reuse an envelope by its id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OpenApi;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Gallerel.Libraries.AspNetCore.Swagger;

/// <summary>
/// Documents the responses of controller actions that return a Collection+JSON document
/// with the <c>ApiCollection</c> envelope.
/// </summary>
/// <remarks>
/// Slots declared <c>ApiCollection</c>, <c>ProblemDetails</c> or void are left alone. A slot
/// declared <see cref="Error" /> is documented as <c>ApiCollection</c>; any other slot of an
/// action returning <see cref="ApiCollection" /> gets an envelope generated from its CLR type.
/// </remarks>
public partial class ApiCollectionResponseOperationFilter : IOperationFilter
{
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // Nothing is rewritten when no responses are documented.
        if (operation.Responses == null)
        {
            return;
        }

        // Computed once per action; it governs every slot that is not an Error slot below.
        var returnsApiCollection = ReturnsApiCollection(context.MethodInfo);

        foreach (var supported in context.ApiDescription.SupportedResponseTypes)
        {
            var type = supported.Type;

            // Error slots are rewritten even for actions that do not return ApiCollection.
            var isError = type == typeof(Error);

            // Already the contract, void, or problem details: leave them be.
            if (type != null && type != typeof(void) && type != typeof(ApiCollection)
                && !typeof(ProblemDetails).IsAssignableFrom(type))
            {
                if (isError || returnsApiCollection)
                {
                    // Only slots that document a response body.
                    var declaresJson = operation.Responses.TryGetValue(
                                           supported.StatusCode.ToString(), out var response)
                                       && response.Content != null;

                    // False when the status key is missing from Responses, for example "200" for
                    // status 200, or when the response declares no content.
                    if (declaresJson)
                    {
                        // Error slots get the plain ApiCollection schema; other slots get the
                        // envelope specific to their payload.
                        var schema = isError
                            ? context.SchemaGenerator.GenerateSchema(typeof(ApiCollection), context.SchemaRepository)
                            : EnvelopeFor(type, context);

                        // Every media type under the slot receives the same schema instance.
                        foreach (var media in response.Content.Values)
                        {
                            media.Schema = schema;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// True for actions whose return type, unwrapped from <c>Task&lt;T&gt;</c>/<c>ValueTask&lt;T&gt;</c>
    /// and <c>ActionResult&lt;T&gt;</c>, is <see cref="ApiCollection" />.
    /// </summary>
    public static bool ReturnsApiCollection(MethodInfo method)
    {
        // A null method gives a null type, so the result is false.
        var returnType = method?.ReturnType;

        if (returnType is { IsGenericType: true })
        {
            // Unwrap Task<T>/ValueTask<T>
            if (returnType.GetGenericTypeDefinition() == typeof(Task<>) ||
                returnType.GetGenericTypeDefinition() == typeof(ValueTask<>))
            {
                returnType = returnType.GetGenericArguments()[0];
            }
        }

        // Task<T> is unwrapped before ActionResult<T>, so Task<ActionResult<ApiCollection>> ends
        // at ApiCollection, while a non-generic Task or IActionResult yields false.
        if (returnType is { IsGenericType: true } && returnType.GetGenericTypeDefinition() == typeof(ActionResult<>))
        {
            returnType = returnType.GetGenericArguments()[0];
        }

        return returnType == typeof(ApiCollection);
    }

    /// <summary>
    /// The <see cref="ApiCollection" /> envelope for a payload, generated from its CLR type:
    /// each <c>Collection.Items[].Data</c> carries the payload's element. Envelopes are stored
    /// once per element in the schema repository and returned as references.
    /// </summary>
    private static IOpenApiSchema EnvelopeFor(Type payload, OperationFilterContext context)
    {
        // Payloads that are not collections use their own type as the element, so Order and
        // List<Order> both map to the envelope keyed on Order.
        var element = ElementType(payload) ?? payload;
        // This schema becomes the Data property and, when it is a reference, supplies the id part
        // below.
        var data = context.SchemaGenerator.GenerateSchema(
            element, context.SchemaRepository);

        // For example, an element referenced as Order gives Gallerel.ApiCollectionOf.Order.
        var id = "Gallerel.ApiCollectionOf." + SchemaIdPart(data, element);

        // The envelope is built only on the first request for this id; later operations with the
        // same element reuse the stored definition.
        if (!context.SchemaRepository.Schemas.ContainsKey(id))
        {
            // Resolving to the stored definitions gives CopyWith their property maps rather than
            // bare references.
            var collection = Resolve(
                context.SchemaGenerator.GenerateSchema(typeof(Collection), context.SchemaRepository), context);
            var item = Resolve(
                context.SchemaGenerator.GenerateSchema(typeof(Item), context.SchemaRepository), context);
            var envelope = Resolve(
                context.SchemaGenerator.GenerateSchema(typeof(ApiCollection), context.SchemaRepository), context);

            // Copies with the declaring property replaced by the payload schema keep every
            // other property and the required list intact.
            var itemSchema = CopyWith(item, "Data", data);
            // Items becomes an array of the item copy, nesting payload, Item, Collection and
            // ApiCollection in that order.
            var body = CopyWith(collection, "Items", new OpenApiSchema
            {
                Type = JsonSchemaType.Array,
                Items = itemSchema
            });
            var result = CopyWith(envelope, "Collection", body);

            result.Description = "The Gallerel Collection+JSON envelope; each Collection.Items[].Data is a "
                                 + element.Name + ".";

            context.SchemaRepository.AddDefinition(id, result);
        }

        // A reference is returned even on first creation, so every response points at the one
        // named definition.
        return new OpenApiSchemaReference(id, context.Document, null);
    }

    /// <summary>
    /// The element type of an array or <c>IEnumerable&lt;T&gt;</c> payload, null for strings,
    /// dictionaries and any other shape.
    /// </summary>
    public static Type ElementType(Type payload)
    {
        // Strings implement IEnumerable<char> but are treated as single values, not collections.
        if (payload == typeof(string))
        {
            return null;
        }

        if (payload.IsArray)
        {
            return payload.GetElementType();
        }

        // GetInterfaces never lists the type itself, so a payload declared as IEnumerable<T> is
        // checked directly.
        var enumerable = payload.IsGenericType && payload.GetGenericTypeDefinition() == typeof(IEnumerable<>)
            ? payload
            : payload.GetInterfaces().FirstOrDefault(
                i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));

        // Dictionaries enumerate key/value pairs, so Dictionary<string, int> returns null and is
        // wrapped as a whole rather than as KeyValuePair items.
        if (enumerable == null || typeof(IDictionary).IsAssignableFrom(payload) || IsGenericDictionary(payload))
        {
            return null;
        }

        return enumerable.GetGenericArguments()[0];
    }

    /// <summary>
    /// True when the type is or implements <c>IDictionary&lt;TKey, TValue&gt;</c>.
    /// </summary>
    private static bool IsGenericDictionary(Type type)
    {
        // Append adds the type itself, which covers a payload declared as the IDictionary<,>
        // interface.
        return type.GetInterfaces().Append(type).Any(
            i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
    }

    /// <summary>A schema reference is resolved to its repository definition; any other schema is returned as it is.</summary>
    private static OpenApiSchema Resolve(IOpenApiSchema schema, OperationFilterContext context)
    {
        // Only a reference whose id is present in the repository is replaced by the stored
        // definition.
        return schema is OpenApiSchemaReference { Reference.Id: { } id } && context.SchemaRepository.Schemas.TryGetValue(id, out var definition)
            ? (OpenApiSchema)definition
            : (OpenApiSchema)schema;
    }

    /// <summary>
    /// <paramref name="source" /> with one property swapped for <paramref name="replacement" />;
    /// appended only if the source did not already document it. Order, required list and
    /// additional-properties flag are the source's.
    /// </summary>
    private static OpenApiSchema CopyWith(OpenApiSchema source, string name, IOpenApiSchema replacement)
    {
        // Keys keep the source's spelling, but the match below ignores case, so a generated "data"
        // property is replaced and keeps the key "data".
        var properties = new Dictionary<string, IOpenApiSchema>(StringComparer.Ordinal);
        var replaced = false;

        foreach (var property in source.Properties ?? new Dictionary<string, IOpenApiSchema>())
        {
            if (string.Equals(property.Key, name, StringComparison.OrdinalIgnoreCase))
            {
                properties[property.Key] = replacement;
                replaced = true;
            }
            else
            {
                properties[property.Key] = property.Value;
            }
        }

        // When no property matched, the replacement is added under the given name, for example
        // "Data".
        if (!replaced)
        {
            properties[name] = replacement;
        }

        // Only the type, properties, required list and additional-properties flag carry over. The
        // required set is copied, so the stored source definition is never changed.
        return new OpenApiSchema
        {
            Type = JsonSchemaType.Object,
            Properties = properties,
            Required = source.Required == null ? null : new HashSet<string>(source.Required, StringComparer.Ordinal),
            AdditionalPropertiesAllowed = source.AdditionalPropertiesAllowed
        };
    }

    /// <summary>The element's schema-document key, falling back to its CLR name for inline schemas.</summary>
    private static string SchemaIdPart(IOpenApiSchema data, Type element)
    {
        // Characters other than letters, digits, dot, underscore and hyphen become underscores; an
        // inline element named Dictionary`2 yields Dictionary_2.
        return InvalidIdCharacters().Replace(data is OpenApiSchemaReference { Reference.Id: { } id } ? id : element.Name, "_");
    }

    [GeneratedRegex(@"[^A-Za-z0-9._-]")]
    private static partial Regex InvalidIdCharacters();
}
