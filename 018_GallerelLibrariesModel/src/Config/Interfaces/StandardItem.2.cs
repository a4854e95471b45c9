/*
 * Adds a required, virtual name of up to 256 characters, an optional description and a web site of
 * up to 1024 characters to the active, soft-delete and audit fields.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config.Interfaces;

public abstract class StandardItem : ConfigActiveDeletedItem, IStandardItem
{
    [Required]
    [StringLength(256)]
    public virtual string Name { get; set; }
    public string Description { get; set; }

    /// <summary>
    /// Intern web site.
    /// </summary>
    [Display(Name = "Web Site"), StringLength(1024)]
    public string WebSite { get; set; }
}
