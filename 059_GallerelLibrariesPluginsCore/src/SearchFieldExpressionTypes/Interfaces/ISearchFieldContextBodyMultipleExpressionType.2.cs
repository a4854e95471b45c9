using System.Collections.Generic;
using System.IO;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;

/// <summary>
/// Interface defining the contract for SearchField Expression Types used for extracting multiple values from 
/// both context properties and message body content in Gallerel SearchFields configured at the SourceService level.
/// Used in Gallerel EventLog Plugin Service
/// </summary>
public interface ISearchFieldContextBodyMultipleExpressionType : ISearchFieldExpressionTypeBase
{
    /// <summary>
    /// Extracts multiple values from both context properties and the event message body using the specified expressions.
    /// </summary>
    /// <param name="expressions">The expressions with unique id to match against context properties and/or body.</param>
    /// <param name="contextProperties">The context properties.</param>
    /// <param name="bodyStream">The body as a stream.</param>
    /// <returns>A set of matching values found in context properties and/or event message body.</returns>
    Dictionary<int, HashSet<string>> ExtractValuesFromEvent(List<KeyValuePair<int, string>> expressions, IDictionary<string, object> contextProperties, Stream bodyStream);

    /// <summary>
    /// Updates the expression.
    /// </summary>
    /// <param name="expression">The expression.</param>
    /// <returns>An updated expression</returns>
    string UpdateExpression(string expression);
}
