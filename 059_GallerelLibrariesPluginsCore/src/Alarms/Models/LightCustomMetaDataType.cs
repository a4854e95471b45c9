namespace Gallerel.Libraries.Plugins.Core.Alarms.Models;

/// <summary>
/// Data type of a custom field
/// </summary>
public enum LightCustomMetaDataType
{
    /// <summary>
    /// Single line text
    /// </summary>
    TextField = 0,

    /// <summary>
    /// Multi line text
    /// </summary>
    TextArea = 1,

    /// <summary>
    /// Link
    /// </summary>
    Link = 2,

    /// <summary>
    /// Single selection
    /// </summary>
    Select = 3,

    /// <summary>
    /// Multiple selection
    /// </summary>
    MultiSelect = 4,

    /// <summary>
    /// Check box
    /// </summary>
    CheckBox = 5,

    /// <summary>
    /// Table
    /// </summary>
    Table = 6,

    /// <summary>
    /// Attachment
    /// </summary>
    Attachment = 7,

    /// <summary>
    /// Date and time
    /// </summary>
    DateTime = 8,

    /// <summary>
    /// Date
    /// </summary>
    Date = 9,

    /// <summary>
    /// Markdown text
    /// </summary>
    Markdown = 10,

    /// <summary>
    /// Mermaid diagram
    /// </summary>
    MermaidDiagram = 11,

    /// <summary>
    /// Link to an item
    /// </summary>
    ItemLink = 16
}
