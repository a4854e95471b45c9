/*
 * Describes a log agent as a StandardItem, linked to its category, status codes and
 * BizTalk-specific settings; the overrides report LogAgentId as the item id and LogAgent as the
 * item type.
 */
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class LogAgent : StandardItem
{
    public int? LogAgentId { get; set; }

    /// <summary>
    /// Limited to 256 characters.
    /// </summary>
    [Display(Name = "Artifact Renaming")]
    [StringLength(256)]
    public string ArtifactRenaming { get; set; }

    public long LogAgentValueId { get; set; }

    public LogAgentCategory LogAgentCategory { get; set; }

    public List<LogStatusCode> LogStatusCodes { get; set; }

    public BizTalkLogAgent BizTalkLogAgent { get; set; }

    public override int? GetItemId()
    {
        return LogAgentId;
    }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.LogAgent;
    }
}
