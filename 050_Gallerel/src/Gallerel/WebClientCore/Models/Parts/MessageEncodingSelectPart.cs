/*
 * Holds the model, values, labels and handlers for the character encoding select.
 */
namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Markup-only part that renders the inline "Character encoding" form group
/// plus the Text (Body) source-encoding info icon. Callers configure the
/// Angular model, value list, and help text via the public properties; the
/// part provides the canonical markup including the conditional help block
/// and the centralised class-display-only rule.
/// </summary>
public class MessageEncodingSelectPart
{
    public string? ElementId { get; set; }

    public string Label { get; set; } = "Character encoding";
    public string Placeholder { get; set; } = "Select Character encoding";
    public string CssClass { get; set; } = "form-group";
    /// <summary>
    /// Model, values and change handler have no defaults and stay null unless set.
    /// </summary>
    public string? NgModel { get; set; }
    public string? Values { get; set; }
    public string? HelpText { get; set; }
    public bool AllowClear { get; set; }
    public string? NgChange { get; set; }
    /// <summary>
    /// Not initialised, so it holds the enum's default member unless the caller sets it.
    /// </summary>
    public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
}
