/*
 * Names the plugin an alarm runs by GUID and version, and derives a display label by comparing
 * that GUID with the fixed plugin identifiers.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Core;

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class AlarmAssembly
{
    /// <summary>
    /// Gets or sets the alarm plugin GUID.
    /// </summary>
    /// <value>
    /// The assembly guid.
    /// </value>
    [Required]
    public Guid PluginGUID { get; set; }

    /// <summary>
    /// Gets or sets the version as major...
    /// </summary>
    /// <value>
    /// The version.
    /// </value>
    public string Version { get; set; }

    /// <summary>
    /// Checks each known GUID in turn and falls back to N/A, for example for the Guid.Empty that a
    /// new AlarmAssembly holds; the label is recomputed on every read and never stored.
    /// </summary>
    public string Type
    {
        get
        {
            if (PluginGUID == PluginGuids.Email)
            {
                return "Email";
            }

            if (PluginGUID == PluginGuids.EmailOptions)
            {
                return "Email options";
            }

            if (PluginGUID == PluginGuids.EventLog)
            {
                return "Event Log";
            }

            if (PluginGUID == PluginGuids.Webhook)
            {
                return "Webhook";
            }

            return "N/A";
        }
    }
}
