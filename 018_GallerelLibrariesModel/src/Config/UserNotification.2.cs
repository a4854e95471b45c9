/*
 * Models a user notification as a config item with a required title of up to 256 characters,
 * content, a status, promotion and global flags, and start and end dates. Its audience is given by
 * role and monitor-view lists, with AllMonitorViews as a separate flag, and by a time interval
 * configuration. UserNotificationId also serves as the config item id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Common;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class UserNotification : ConfigCreatedChangedItem
{
    public int? UserNotificationId { get; set; }

    [Required]
    [StringLength(256)]
    public string Title { get; set; }

    public string Content { get; set; }

    public UserNotificationStatus Status { get; set; }

    public bool IsPromoted { get; set; }

    public bool IsGlobal { get; set; }

    public bool AllMonitorViews { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public List<Role> Roles { get; set; }

    public List<MonitorView> MonitorViews { get; set; }

    public TimeIntervalConfig TimeIntervalConfig { get; set; }

    public override int? GetItemId()
    {
        return this.UserNotificationId;
    }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.UserNotification;
    }
}
