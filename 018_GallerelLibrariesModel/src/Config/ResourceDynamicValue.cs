/*
 * Named dynamic list that groups resources, categories and applications into one reusable
 * selection, exposed to the config-item base through ResourceDynamicValueId and the
 * ResourceDynamicValue item type. The three lists are independent and have no initializer, so each
 * is null until assigned.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// ResourceDynamicValue
/// </summary>
[Serializable]
public class ResourceDynamicValue : Interfaces.ConfigActiveDeletedItem
{
    /// <summary>
    /// Nullable, so a list without an assigned id reports a null item id.
    /// </summary>
    public int? ResourceDynamicValueId { get; set; }

    /// <summary>
    /// OBS! Name is also used as Database column name.
    /// </summary>
    [Required]
    public string Name { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// All the Resources in the Dynamic List
    /// </summary>
    public List<ControlDynamicValues.ControlDynamicValueResource> Resources { get; set; }

    /// <summary>
    /// All the Categories in the Dynamic List
    /// </summary>
    public List<ControlDynamicValues.ControlDynamicValueCategory> Categories { get; set; }

    /// <summary>
    /// All the Applications in the Dynamic List
    /// </summary>
    public List<ControlDynamicValues.ControlDynamicValueApplication> Applications { get; set; }

    public override int? GetItemId()
    {
        return ResourceDynamicValueId;
    }

    public override Types.ConfigItemTypes GetConfigItemType()
    {
        return Types.ConfigItemTypes.ResourceDynamicValue;
    }
}
