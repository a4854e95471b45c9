using System.Collections.Generic;
using System.IO;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Models;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;

/// <summary>
/// Interface for the Expression Resolver service
/// This interface is not a Plugin, and is not discoverable
/// </summary>
public interface IExpressionResolver
{
    /// <summary>
    /// Resolves the expressions.
    /// </summary>
    /// <param name="contextProperties">The context properties.</param>
    /// <param name="bodyStream">The body stream.</param>
    /// <param name="bodyInputSelection">The body input selection.</param>
    /// <param name="contextKeySelected">The context key selected.</param>
    /// <param name="contextInputSelection">The context input selection.</param>
    /// <returns>A list containing expressions</returns>
    HashSet<string> ResolveExpressions(
        IDictionary<string, string> contextProperties,
        Stream bodyStream,
        InputSelection bodyInputSelection,
        string contextKeySelected,
        InputSelection contextInputSelection);
}
