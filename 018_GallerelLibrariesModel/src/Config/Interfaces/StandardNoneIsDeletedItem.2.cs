/*
 * Has the same name, description and web site fields as StandardItem, but on the audit base alone.
 * It therefore has no active or deleted flag, and its Name is not virtual.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config.Interfaces;

public abstract class StandardNoneIsDeletedItem : ConfigCreatedChangedItem, IStandardNoneIsDeletedItem
{
    [Required]
    [StringLength(256)]
    public string Name { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Intern web site.
    /// </summary>
    [Display(Name = "Web Site"), StringLength(1024)]
    public string WebSite { get; set; }
}
