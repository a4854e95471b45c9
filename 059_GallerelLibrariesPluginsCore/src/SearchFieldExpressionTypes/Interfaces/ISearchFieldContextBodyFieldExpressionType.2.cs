using System.Collections.Generic;
using System.IO;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;

/// <summary>
/// Interface defining the contract for SearchField Expression Types used for extracting values from
/// context properties, message body content and previously populated fields before uploading to the
/// Gallerel EventLogDatabase
/// </summary>
public interface ISearchFieldContextBodyFieldExpressionType : ISearchFieldExpressionTypeBase
{
    /// <summary>
    /// Extracts values from both context properties, the event message body and previously populated fields
    /// using the specified expression.
    /// </summary>
    /// <param name="expression">The expression to match against context properties and/or body.</param>
    /// <param name="contextProperties">The context properties.</param>
    /// <param name="bodyStream">The body as a stream.</param>
    /// <param name="fieldValues">The previously populated fields from the database.</param>
    /// <returns>A set of matching values found in context properties and/or event message body and previously populated fields.</returns>
    HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, Stream bodyStream, IDictionary<string, object> fieldValues);

    /// <summary>
    /// Updates the expression.
    /// </summary>
    /// <param name="expression">The expression.</param>
    /// <returns>An updated expression</returns>
    string UpdateExpression(string expression);
}
