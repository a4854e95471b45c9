namespace Gallerel.Libraries.Core;

/// <summary>
/// One supported document macro for the editor picker.
/// </summary>
public sealed class DocumentMacroDefinition
{
    /// <summary>
    /// Gets or sets the macro name without braces.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the localized description.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the sample output.
    /// </summary>
    public string Example { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the picker category.
    /// </summary>
    public string Category { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets when the macro is available.
    /// </summary>
    public string Availability { get; set; } = string.Empty;
}

/// <summary>
/// Canonical picker category names shared by the catalog and article editor.
/// </summary>
public static class DocumentMacroCategories
{
    /// <summary>
    /// Date and time macros.
    /// </summary>
    public const string DateAndTime = "Date and time";

    /// <summary>
    /// Article metadata macros.
    /// </summary>
    public const string Article = "Article";

    /// <summary>
    /// Integration environment macros.
    /// </summary>
    public const string Environment = "Environment";

    /// <summary>
    /// Linked repository entity macros.
    /// </summary>
    public const string Entity = "Repository entity";

    /// <summary>
    /// Live monitoring resource macros.
    /// </summary>
    public const string Resource = "Resource";

    /// <summary>
    /// C4 diagram component node macros.
    /// </summary>
    public const string Node = "C4 diagram node";

    /// <summary>
    /// Picker category display order.
    /// </summary>
    public static readonly string[] Order =
    [
        DateAndTime,
        Article,
        Environment,
        Entity,
        Resource,
        Node
    ];
}
