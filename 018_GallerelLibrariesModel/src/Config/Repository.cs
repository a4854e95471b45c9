/*
 * Describes a source-system repository: a required lower-case Name, a required DisplayName, an
 * activity flag that decides whether it may send messages, a soft-delete flag and audit fields.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class Repository
{
    /// <summary>
    /// Non-nullable, so a repository without an assigned id carries 0 rather than null.
    /// </summary>
    public int RepositoryId { get; set; }

    /// <summary>
    /// Lower cased repository name. Is used in MQ queues etc. 
    /// </summary>
    [Required]
    public string Name { get; set; }

    [Required]
    public string DisplayName { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Is the repository active and is allowed to send messages to the server
    /// </summary>
    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; }

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; }

    public DateTime Changed { get; set; }
}
