/*
 * An expression type that reads one string value from a message stream with a given expression.
 */
using System.IO;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces
{
    public interface ISearchFieldExpressionType : ISearchFieldExpressionTypeBase
    {
        /// <summary>
        ///     Extracts values from the provided stream using the provided expression.
        /// </summary>
        string ExtractValueFromMessage(string expression, Stream stream);
    }
}
