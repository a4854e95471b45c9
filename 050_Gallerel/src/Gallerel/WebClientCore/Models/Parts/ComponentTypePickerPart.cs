/*
 * Holds the settings a view reads to render the component type picker and its Edit and New
 * buttons. Most values are Angular expressions or names that are placed into the markup, so they
 * must match members on the page's scope. The non-nullable strings carry working defaults, so an
 * empty instance still renders the standard block. Several doc comments state that a null optional
 * member leaves its attribute out.
 */
namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Renders the Component Type picker block: the select2-backed picker plus the
/// Edit and New buttons (with their dropDownDirective
/// <c>auth-perm create-or-modify button show-edit open-edit="openEditComponentType($event)"</c>
/// and <c>auth-perm create-or-modify button show-new open-new="openNewComponentType($event)"</c>
/// attributes). Callers configure the click handlers via <see cref="OnSelect"/>,
/// the edit/new directive bindings, and the visibility predicate.
/// </summary>
public class ComponentTypePickerPart
{
    /// <summary>Optional outer element id (e.g. <c>id="mapifyPickerGroup"</c>). When null no id is rendered.</summary>
    public string? ElementId { get; set; }

    /// <summary>
    /// The label, wrapper class and placeholder all have defaults, so most callers set none of
    /// them.
    /// </summary>
    public string Label { get; set; } = "Component Type";
    public string CssClass { get; set; } = "form-group";
    public string Placeholder { get; set; } = "Select Component Type...";
    /// <summary>
    /// The default expression reads selected from a scope object named ctModel. A page that holds
    /// the selection elsewhere must override this.
    /// </summary>
    public string NgModel { get; set; } = "ctModel.selected";

    /// <summary>Optional <c>ng-disabled="…"</c> attribute on the picker.</summary>
    public string? NgDisabled { get; set; }

    /// <summary>Optional help text rendered below the picker (small muted form-text). Returns an empty string when null.</summary>
    public string? HelpText { get; set; }

    /// <summary>Name of the scoped <c>refreshComponentTypes</c> function. Defaults to <c>refreshComponentTypes</c>.</summary>
    public string LoadFunction { get; set; } = "refreshComponentTypes";

    /// <summary>
    /// Defaults to ctDirector. The page's scope must use the same name.
    /// </summary>
    public string Director { get; set; } = "ctDirector";

    /// <summary>
    /// Has no default, so a caller that sets nothing gets null here.
    /// </summary>
    public string? OnSelect { get; set; }

    /// <summary>Optional passthrough of <c>appendToBody</c>, which renders the picker's dropdown menu into <c>document.body</c>.</summary>
    public bool AppendToBody { get; set; }

    /// <summary>Include id in the picker match and dropdown option text (e.g. <c>Text (Id)</c>).</summary>
    public bool ShowIdInMatch { get; set; }

    /// <summary>Hides the "(No choice)" preset position from the dropdown options (natural lists, e.g. Map tabs).</summary>
    public bool ShowNoChoice { get; set; }

    /// <summary>Include the component type category in the picker match and dropdown option text (e.g. <c>Text – Category</c>).</summary>
    public bool ShowCategoryInMatch { get; set; }

    /// <summary>When true, row previews use the sample MessageType template instead of the component type&rsquo;s stored InvisibleMarkup. Default false.</summary>
    public bool ShowPreview { get; set; }

    /// <summary>When true, stops bubble-phase keydown on the field (used when nested inside a key-capturing panel). Default false.</summary>
    public bool StopKeydownPropagation { get; set; }

    /// <summary>
    /// Controls what Edit / New mean relative to the selected item.
    /// <c>PermittedCreateOrModify.CreateOrModify</c> is meant for dev / all trusted users.
    /// Set <c>PermittedCreateOrModify.CreateOnly</c> for
    /// marketplace installs / non-elevated paths: New targets Global unless an own item is selected; Edit is
    /// disabled for global items.
    ///
    /// When the API returns names like <c>Text (My product)</c>, product-only users can <b>only</b> modify those;
    /// unnamespaced rows are treated as global and may resolve to <c>Text (Gallerel)</c> for modify.
    /// </summary>
    public PermittedCreateOrModify PermittedCreateOrModify { get; set; }

    /// <summary>Optional <c>ng-click</c> expression on the Edit / New buttons. Defaults to <c>openEditComponentType($event)</c>.</summary>
    public string EditClick { get; set; } = "openEditComponentType($event)";
    /// <summary>
    /// The New button has its own default, openNewComponentType($event). It is set apart from
    /// EditClick, so overriding one click leaves the other unchanged.
    /// </summary>
    public string NewClick { get; set; } = "openNewComponentType($event)";

    /// <summary>Optional data-testid for production E2E tests only. Omitted when null.</summary>
    public string? TestId { get; set; }

    /// <summary>Optional data-testid for the Edit button. Omitted when null.</summary>
    public string? EditTestId { get; set; }

    /// <summary>Optional data-testid for the New button. Omitted when null.</summary>
    public string? NewTestId { get; set; }

    /// <summary>Optional filter expression applied to the dropdown match model on open (<c>settings.groupFilter</c>).</summary>
    public string? GroupFilter { get; set; }

    /// <summary>Optional group-by expression rendered as a <c>group-by</c> attribute on the picker <c>select</c>.</summary>
    public string? GroupBy { get; set; }
}
