using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core.Interfaces
{
    /// <summary>
    /// Parses a specific source-format payload into a normalized C4ImportModel.
    /// Parsers are stateless and MUST NOT touch the database.
    /// </summary>
    public interface IC4DiagramFormatParser
    {
        C4SourceFormat Format { get; }
        C4ImportModel Parse(string input);

        /// <summary>
        /// Parse with the user's diagram-type hint from the import dialog. Each parser
        /// applies it through its own rule (see <see cref="C4DiagramTypeResolver.Resolve"/>):
        /// <see cref="C4DiagramType.Custom"/> lets the format decide, anything else overrides it
        /// for viewpoint-based formats. Defaults to <see cref="Parse(string)"/>.
        /// </summary>
        C4ImportModel Parse(string input, C4DiagramType diagramTypeHint) => Parse(input);
    }
}
