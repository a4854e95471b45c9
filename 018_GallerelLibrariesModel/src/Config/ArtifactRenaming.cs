/*
 * Describes one addition to a display field through SearchField, Value, DisplayFieldType,
 * EventDetail and Repository, with Value limited to 256 characters. The length attribute is
 * written with global::System because, inside this namespace, System names the Model.Config.System
 * type.
 */
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

public class ArtifactRenaming
{
    /// <summary>
    /// Gets or sets the search field. WHERE should we add another display field value
    /// </summary>
    /// <value>
    /// The search field.
    /// </value>
    public SearchField SearchField { get; set; }

    public EventDetail EventDetail { get; set; }
    public Repository Repository { get; set; }

    /// <summary>
    /// Gets or sets the value. WHAT value should be added to the display field.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
    [global::System.ComponentModel.DataAnnotations.StringLength(256)]
    public string Value { get; set; }

    public DisplayFieldType DisplayFieldType { get; set; }
}
