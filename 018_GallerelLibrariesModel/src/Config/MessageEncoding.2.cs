/*
 * Serializable config record for a message encoding, carrying validation limits for Name
 * (required, 256 characters) and WebSite (1024), and reporting its nullable id and a fixed
 * MessageEncoding type tag through the ConfigActiveDeletedItem overrides.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class MessageEncoding : ConfigActiveDeletedItem
{
    public int? MessageEncodingId { get; set; }

    public Guid? PluginGUID { get; set; }

    [Required]
    [StringLength(256)]
    public string Name { get; set; }

    public string Description { get; set; }

    [Display(Name = "Web Site")]
    [StringLength(1024)]
    public string WebSite { get; set; }

    public string Version { get; set; }

    /// <summary>
    /// Yields null whenever MessageEncodingId has not been set.
    /// </summary>
    public override int? GetItemId()
    {
        return MessageEncodingId;
    }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.MessageEncoding;
    }
}
