/*
 * Describes a log agent as a StandardItem. It holds its own id, an artifact renaming text, the
 * long value id of the agent in its source system, its category, its log status codes and a linked
 * BizTalk log agent. It maps itself to the LogAgent config item type through the two overrides.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Key metadata for the LogAgents.
    /// </summary>
    [Serializable]
    public class LogAgent : StandardItem
    {
        /// <summary>
        /// Get or set the Id for LogAgent.
        /// </summary>
        public int? LogAgentId { get; set; }

        /// <summary>
        /// Display gives the label for UI use; StringLength caps the text at 256 characters only
        /// when DataAnnotations validation runs, not on plain assignment.
        /// </summary>
        [Display(Name = "Artifact Renaming")]
        [StringLength(256)]
        public string ArtifactRenaming { get; set; }

        /// <summary>
        /// Get or set the Id of this object in the underlying BizTalk Administrative database.
        /// </summary>
        public long LogAgentValueId { get; set; }

        /// <summary>
        /// Get - The Log Agent Category.
        /// </summary>
        public LogAgentCategory LogAgentCategory { get; set; }

        /// <summary>
        /// Get or set the associated Status Objects.
        /// </summary>
        public List<LogStatusCode> LogStatusCodes { get; set; }

        /// <summary>
        /// Get or Set the underlying BizTalk Log Agent.
        /// </summary>
        public BizTalkLogAgent BizTalkLogAgent { get; set; }

        /// <summary>
        /// Get item Id.
        /// </summary>
        /// <returns></returns>
        public override int? GetItemId()
        {
            // Null until LogAgentId is set.
            return this.LogAgentId;
        }

        /// <summary>
        /// Gets type of ConfigItem.
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogAgent;
        }
    }
}
