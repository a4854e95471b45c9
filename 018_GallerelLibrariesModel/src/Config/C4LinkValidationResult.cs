namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents the result of link validation.
/// </summary>
[Serializable]
public class C4LinkValidationResult
{
   /// <summary>
   /// Gets or sets a value indicating whether the link is valid.
   /// </summary>
   public bool IsValid { get; set; } = true;

   /// <summary>
   /// Gets or sets validation errors.
   /// </summary>
   public List<string> Errors { get; set; } = [];

   /// <summary>
   /// Gets or sets non-blocking warning messages.
   /// </summary>
   public List<string> Warnings { get; set; } = [];
}
