/*
 * Runs before each action it decorates. On invalid model state it turns every entry into Error
 * records through ToErrors, leaves them in HttpContext.Items for code later in the same request,
 * and then empties the model state. ToErrors is static and keeps no state, so it can also be
 * called directly with any ModelStateDictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.LogApiCore.v1.Filters;

/// <summary>
/// Defers ASP.NET Core's automatic 400 response: when model binding or validation fails, the errors
/// are converted to Collection.json <see cref="Error"/> objects, stored in
/// <see cref="Microsoft.AspNetCore.Http.HttpContext.Items"/> under <see cref="BindingErrorsKey"/>,
/// and the model state is cleared so the action still runs.
/// </summary>
public class SuppressDefaultModelStateValidation : ActionFilterAttribute
{
    /// <summary>HttpContext.Items key for binding failures that need to survive past this filter.</summary>
    public const string BindingErrorsKey = "Gallerel.LogApi.BindingErrors";

    /// <inheritdoc />
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        // With valid state nothing is written, so later readers must treat a missing
        // BindingErrorsKey entry as meaning no errors.
        if (context.ModelState.IsValid)
        {
            return;
        }

        // Offload binding errors to HttpContext.Items so they can be read later in the request.
        context.HttpContext.Items[BindingErrorsKey] = ToErrors(
            context.ModelState,
            parameterNames: context.ActionDescriptor.Parameters.Select(p => p.Name));

        // Clearing stops MVC's InvalidModelStateResponseFactory from producing its native 400.
        context.ModelState.Clear();
    }

    /// <summary>
    /// Converts a <see cref="ModelStateDictionary"/> into a flat list of <see cref="Error"/>
    /// objects suitable for embedding in a Collection.json <c>collection.error.errors</c> array.
    /// </summary>
    /// <remarks>
    /// Errors whose key matches one of the supplied parameter names (case-insensitive) are treated as
    /// parameter errors. All other errors are treated as binding errors: a leading <c>$.</c> or <c>$</c>
    /// before <c>[</c> is stripped from the key, and a bare <c>$</c> or an empty key becomes <c>body</c>.
    /// Errors without a message are skipped. Binding errors are returned when there are any; otherwise
    /// the parameter errors are returned.
    /// </remarks>
    /// <param name="modelState">Model state of the current action.</param>
    /// <param name="parameterNames">Descriptor parameter names (optional); used to recognise parameter errors.</param>
    /// <returns>A list of <see cref="Error"/> objects.</returns>
    public static List<Error> ToErrors(
        ModelStateDictionary modelState,
        IEnumerable<string> parameterNames = null)
    {
        // A null parameterNames gives an empty set, so every error becomes a binding error; the
        // lookup ignores case, so key "id" matches parameter "Id".
        var knownParameters = new HashSet<string>(parameterNames ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase);
        var bindingErrors = new List<Error>();
        var parameterErrors = new List<Error>();

        foreach (var entry in modelState)
        {
            foreach (var error in entry.Value.Errors)
            {
                // ErrorMessage is preferred, and the exception's message is used only when
                // ErrorMessage is blank.
                var message = !string.IsNullOrWhiteSpace(error.ErrorMessage)
                    ? error.ErrorMessage
                    : error.Exception?.Message;

                // Entries with neither text are dropped, so the result can be empty even though
                // the model state was invalid.
                if (string.IsNullOrWhiteSpace(message))
                {
                    continue;
                }

                // Mapping a null key to empty keeps the StartsWith checks from throwing and lets
                // the empty key become "body" below.
                var key = entry.Key ?? string.Empty;

                // Errors keyed by one of the action's parameter names.
                if (knownParameters.Contains(key))
                {
                    parameterErrors.Add(new Error { Title = key, Message = message });
                    continue;
                }

                // Strip JSON path prefixes emitted by ASP.NET Core's model binding:
                //   $.Field           -> Field
                //   $.Item[0].Field   -> Item[0].Field
                //   $[0].Field        -> [0].Field
                //
                // The error message itself passes through verbatim on the Error.Message property.
                var strippedKey = key;
                // Keys with no "$" prefix, such as "Level", pass through unchanged.
                if (strippedKey.StartsWith("$.", StringComparison.Ordinal))
                {
                    strippedKey = strippedKey[2..];
                }
                else if (strippedKey.StartsWith("$[", StringComparison.Ordinal))
                {
                    // Slicing from index 1 drops only the "$" and keeps the opening bracket, so
                    // the array index stays readable.
                    strippedKey = strippedKey[1..];
                }
                else if (strippedKey == "$" || strippedKey.Length == 0)
                {
                    // A bare root or an empty key refers to the request body as a whole rather
                    // than to one field.
                    strippedKey = "body";
                }

                bindingErrors.Add(new Error
                {
                    Title = strippedKey,
                    Message = message,
                });
            }
        }

        // The two lists are exclusive: one body error plus two parameter errors returns only the
        // body error, and parameter errors appear only when no binding error exists.
        return bindingErrors.Count > 0 ? bindingErrors : parameterErrors;
    }
}
