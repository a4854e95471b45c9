/*
 * Like the context-and-body expression type, but extraction also receives a string-keyed
 * dictionary of object field values alongside the context properties and body stream. Matches come
 * back as a set.
 */
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Models;
using System.Collections.Generic;
using System.IO;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces
{
    public interface ISearchFieldContextBodyFieldExpressionType : ISearchFieldExpressionTypeBase
    {
        /// <summary>
        ///     Extracts values from the provided expression.
        /// </summary>
        HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, Stream bodyStream, IDictionary<string, object> fieldValues);

        /// <summary>
        /// Updates the expression to latest version.
        /// </summary>
        string UpdateExpression(string expression);
    }
}
