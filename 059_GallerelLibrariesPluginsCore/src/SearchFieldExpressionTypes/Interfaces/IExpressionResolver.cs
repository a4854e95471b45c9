/*
 * Resolves values from a message's context properties and body stream, with separate input
 * selections for body and context and a chosen context key. Results are a set, so duplicates
 * collapse.
 */
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Models;
using System.Collections.Generic;
using System.IO;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces
{
    public interface IExpressionResolver
    {
        /// <summary>
        /// Resolve and extract values from message using the specified expressions.
        /// </summary>
        HashSet<string> ResolveExpressions(IDictionary<string, string> contextProperties, Stream bodyStream, InputSelection bodyInputSelection, string contextKeySelected, InputSelection contextInputSelection);
    }
}
