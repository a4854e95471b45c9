using System.IO;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;

/// <summary>
/// Extract a value from the message body using the specified expression.
/// </summary>
public interface ISearchFieldExpressionType : ISearchFieldExpressionTypeBase
{
    /// <summary>
    /// Extracts a value from the event message body that matches the specified expression expression.
    /// </summary>
    /// <param name="expression">The expression to match against the message body.</param>
    /// <param name="stream">Event Message Body</param>
    /// <returns>The first matching value found in the event message body, or <see langword="null" /> if no match is found.</returns>
    string ExtractValueFromMessage(string expression, Stream stream);
}
