namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// View-side variant of <see cref="ScopePickerPart"/>: renders the same
/// <c>uib-dropdown</c> markup but without an inner <c>multiple</c>/checkbox
/// switch and with options that are <b>clickable but read-only</b>. Each
/// <c>&lt;li&gt;</c> carries an <c>ng-click</c> that calls
/// <c>Picker.setData([...], [...])</c>, letting end users step between
/// scopes from the dropdown surface while typed edits remain disabled.
/// </summary>
public class C4ScopePickerPart
{
    /// <summary>
    /// Angular expression resolving to the <c>&lt;c4-scope-picker&gt;</c>
    /// component instance, e.g. <c>"ctrl.c4ContractsPicker"</c> or
    /// <c>"c4MessageTypesPicker"</c>.
    /// </summary>
    public required string Picker { get; set; }

    /// <summary>
    /// Stable DOM id placed on the underlying <c>&lt;input type="text"&gt;</c>.
    /// </summary>
    public required string InputId { get; set; }

    /// <summary>
    /// Base <c>data-testid</c> automation prefix. Appends <c>-input</c> so the
    /// rendered input becomes e.g. <c>view-c4-system-scope-contracts-input</c>.
    /// Defaults to <c>scope</c>.
    /// </summary>
    public string TestIdBase { get; set; } = "scope";

    /// <summary>
    /// Optional <c>ng-if</c> expression that hides the whole part (used to
    /// swap manual/bulk/read pickers based on page state).
    /// </summary>
    public string? AppendToParent { get; set; }

    /// <summary>
    /// Optional <c>ng-disabled</c> expression; forwarded to the underlying
    /// input. The view-side passes <c>true</c> to keep the input structurally
    /// read-only.
    /// </summary>
    public string? Disabled { get; set; }

    /// <summary>
    /// Optional extra CSS class appended to the host <c>&lt;div class="form-group"&gt;</c>.
    /// </summary>
    public string? CssClass { get; set; }
}
