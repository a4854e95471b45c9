using Gallerel.Libraries.Model.Config.Types;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents a request to validate C4 import markup and resolve it against repository entities.
/// </summary>
[Serializable]
public class C4ImportValidationRequest
{
   /// <summary>
   /// Gets or sets the raw diagram text to validate (Mermaid or Draw.io).
   /// </summary>
   [Required]
   public string MermaidMarkup { get; set; } = string.Empty;

   /// <summary>
   /// Gets or sets the diagram source format.
   /// </summary>
   public C4SourceFormat SourceFormat { get; set; }

   /// <summary>
   /// Gets or sets the diagram type detected from markup, which may be overridden by the user.
   /// </summary>
   public C4DiagramType? DiagramTypeOverride { get; set; }

   /// <summary>
   /// Gets or sets a value indicating whether Draw.io exports should split comma-separated multiline
   /// node values into separate runtime flow steps by default.
   /// The user can override this value per flow label in the import dialog.
   /// </summary>
   public bool DrawioSplitFlowOnComma { get; set; }

   /// <summary>
   /// Gets or sets a value indicating whether Draw.io exports should split semicolon-separated multiline
   /// node values into separate runtime flow steps by default.
   /// The user can override this value per flow label in the import dialog.
   /// </summary>
   public bool DrawioSplitFlowOnSemicolon { get; set; }

   /// <summary>
   /// Gets or sets a value indicating whether new line breaks in Draw.io node labels should be treated as CSV fields.
   /// Enabled by default because Draw.io uses new lines inside quoted CSV cells for one-to-many relationships.
   /// Disable this when Draw.io new lines should remain visible as intentional text, for example bullet points.
   /// </summary>
   public bool DrawioSplitFlowOnNewLine { get; set; } = true;
}
