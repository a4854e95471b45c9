using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core.Interfaces;

/// <summary>
/// <para>Parses one C4-model diagram format (see <see cref="C4SourceFormat"/>) into the canonical
/// <see cref="C4ImportModel"/>.</para>
/// </summary>
/// <remarks>
/// <para>One class per format: a class holds a format's parsing rules in one place. Adding a format
/// adds a class, not a branch.</para>
/// </remarks>
public interface IC4DiagramFormatParser
{
    /// <summary>
    /// <para>The format this parser handles.</para>
    /// </summary>
    C4SourceFormat Format { get; }

    /// <summary>
    /// <para>Parses the source text.</para>
    /// </summary>
    /// <param name="input">The diagram source text.</param>
    C4ImportModel Parse(string input);

    /// <summary>
    /// <para>Parses the source text, committing — for the formats that can hold several diagram graphs —
    /// to <paramref name="diagramTypeHint"/>'s graph.</para>
    /// </summary>
    /// <remarks>
    /// <para>The default ignores the hint: a one-graph format has no graph to choose.</para>
    /// </remarks>
    /// <param name="input">The diagram source text.</param>
    /// <param name="diagramTypeHint">The graph the client has chosen.</param>
    C4ImportModel Parse(string input, C4DiagramType diagramTypeHint)
        => this.Parse(input);
}
