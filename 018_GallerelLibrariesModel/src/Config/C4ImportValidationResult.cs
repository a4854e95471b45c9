namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents the validation result for C4 Mermaid import.
/// </summary>
[Serializable]
public class C4ImportValidationResult
{
   /// <summary>
   /// Gets or sets a value indicating whether the markup is valid and can be imported.
   /// </summary>
   public bool IsValid { get; set; }

   /// <summary>
   /// Gets or sets parsed import model when valid.
   /// </summary>
   public C4ImportModel ParsedDiagram { get; set; } = new();

   /// <summary>
   /// Gets or sets entity match rows for nodes.
   /// </summary>
   public List<C4ImportEntityMatch> EntityMatches { get; set; } = [];

   /// <summary>
   /// Gets or sets validation errors.
   /// </summary>
   public List<string> ValidationErrors { get; set; } = [];

   /// <summary>
   /// Gets or sets non-fatal warnings.
   /// </summary>
   public List<string> Warnings { get; set; } = [];

   /// <summary>
   /// Gets or sets normalized Mermaid preview when available.
   /// </summary>
   public string? MermaidPreview { get; set; }

   /// <summary>
   /// Gets or sets a value indicating whether subject resolution is required before import.
   /// True when no subject was specified in the markup and the user must pick one.
   /// </summary>
   public bool SubjectResolutionRequired { get; set; }

   /// <summary>
   /// Gets or sets the list of entity candidates offered when subject resolution is required.
   /// </summary>
   public List<C4ImportSubjectCandidate> SubjectCandidates { get; set; } = [];
}
