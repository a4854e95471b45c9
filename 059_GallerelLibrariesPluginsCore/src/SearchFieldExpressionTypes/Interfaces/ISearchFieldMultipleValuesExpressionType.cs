/*
 * An expression type that returns all matches from a stream as a list, which keeps their order and
 * duplicates, unlike the set-returning types.
 */
using System.Collections.Generic;
using System.IO;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces
{
    public interface ISearchFieldMultipleValuesExpressionType : ISearchFieldExpressionTypeBase
    {
        /// <summary>
        ///     Extracts values from the provided stream using the provided expression.
        /// </summary>
        List<string> ExtractValuesFromMessage(string expression, Stream stream);
    }
}
