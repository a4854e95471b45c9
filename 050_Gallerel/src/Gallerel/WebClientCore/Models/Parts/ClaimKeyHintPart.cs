namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Renders the inline grey hint beneath the "Claim keys and values" tag list:
/// <c>Format: key:value — Optional.</c> Intended as a direct sibling element
/// (typically a <c>&lt;p class="stacktrace_border padding mb-0"&gt;</c>) so it
/// visually reads as a continuation of the milestones send JSON body shown
/// above it.
/// </summary>
public class ClaimKeyHintPart
{
    /// <summary>
    /// Optional Angular model expression to bind on the inner <c>&lt;code&gt;</c>
    /// element. Pass an empty string <c>""</c> to force the binding off, omit
    /// for the same effect.
    /// </summary>
    public string? NgModel { get; set; }

    /// <summary>Reserved for future compact-mode rendering; currently a no-op.</summary>
    public bool Compact { get; set; }
}
