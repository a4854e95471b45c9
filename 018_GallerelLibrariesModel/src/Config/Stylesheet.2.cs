namespace Gallerel.Libraries.Model.Config;

using Comparers;
using Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using global::System.Collections.Generic;

/// <summary>
/// Transformation stylesheet with template and rendering metadata for message content.
/// </summary>
[Serializable]
public class Stylesheet : ConfigActiveDeletedItem
{
    public Stylesheet()
    {
        // New stylesheets start active; ContentIsJson is already true from its initializer.
        IsActive = true;
    }

    /// <summary>
    /// Gets or sets a value indicating whether the template content is JSON.
    /// </summary>
    public bool ContentIsJson { get; set; } = true;

    /// <summary>
    /// Gets or sets the stylesheet id.
    /// </summary>
    public int? StylesheetId { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the template.
    /// </summary>
    public string Template { get; set; }

    /// <summary>
    /// Gets or sets the template type.
    /// </summary>
    public StylesheetTemplateType TemplateType { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether render as HTML.
    /// </summary>
    public bool RenderAsHTML { get; set; }

    /// <summary>
    /// Gets or sets the message types that are using the stylesheet.
    /// </summary>
    public List<StylesheetsInMessageTypes> MessageTypes { get; set; }

    /// <summary>
    /// The obsolete StylesheetComparer and StylesheetDataComparer below are marked as errors, so
    /// any use fails to compile. They only inherit the replacement comparers.
    /// </summary>
    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.Stylesheet;
    }

    /// <summary>
    /// Config identity is StylesheetId, which is null on a new instance.
    /// </summary>
    public override int? GetItemId()
    {
        return this.StylesheetId;
    }
}
/// <summary>
/// Use <seealso cref="Stylesheet_Id_Comparer"/> instead.
/// </summary>
[Obsolete("Use Stylesheet_Id_Comparer instead", true)]
public class StylesheetComparer : Stylesheet_Id_Comparer
{

}

/// <summary>
/// Use <seealso cref="Stylesheet_Data_Comparer"/> instead.
/// </summary>
[Obsolete("Use Stylesheet_Data_Comparer instead", true)]
public class StylesheetDataComparer : Stylesheet_Data_Comparer
{

}
