using System.Collections.Generic;
using System.IO;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;

/// <summary>
/// Extracts multiple values from the message body using the specified  expression.
/// </summary>
public interface ISearchFieldMultipleValuesExpressionType : ISearchFieldExpressionTypeBase
{
    /// <summary>
    /// Extracts multiple values from the event message body that match the specified expression.
    /// </summary>
    /// <param name="expression">The expression to match against the message body.</param>
    /// <param name="stream">Event Message Body</param>
    /// <returns>A list of matching values found in the event message body, or an empty list if no matches are found.</returns>
    List<string> ExtractValuesFromMessage(string expression, Stream stream);
}
