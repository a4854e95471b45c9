/*
 * Holds one port record: a required name, a free-form description, a raw byte payload with a
 * version, the customer and environment it came from, and audit fields. Size, IsProcessed and
 * IsDeleted carry component-model defaults (null, false, false) for serializers and tools that
 * honor DefaultValue.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class Port
{
    public int? PortId { get; set; }

    [Required]
    public string Name { get; set; }
    public string Description { get; set; }

    /// <summary>
    /// Raw payload bytes; Size is a separate stored value and is not computed from this array's
    /// length.
    /// </summary>
    public byte[] Data { get; set; }

    public string Version { get; set; }

    public string SourceCustomer { get; set; }

    public string SourceEnvironment { get; set; }

    /// <summary>
    /// Entire size of the Port as a decimal figure representing bytes.
    /// E.g. 2051 bytes eq ~ 2 kilobytes.
    /// </summary>
    [DefaultValue(null)] //If not set then it's NULL and NO default value chouldn't be added to the port if null.
    public int? Size { get; set; }

    /// <summary>
    /// Is the entire Port Processed (TRUE), or was a view saved that just shows partial information? (FALSE)  
    /// </summary>
    [DefaultValue(false)]
    public bool IsProcessed { get; set; }

    /// <summary>
    /// Has the Port been deleted
    /// </summary>
    [DefaultValue(false)]
    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; }

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; }

    public DateTime Changed { get; set; }

}
