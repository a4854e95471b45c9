/*
 * Notification with a required title of at most 256 characters, content, status and a start and
 * end date. It is targeted through role and monitor view lists plus flags, and its overrides
 * report its id and item type to the ConfigDeletedItem base.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config {
	[Serializable]
	public class UserNotification : ConfigDeletedItem {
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

      public override int? GetItemId() {
			return UserNotificationId;
      }

      public override ConfigItemTypes GetConfigItemType() {
			return ConfigItemTypes.UserNotification;
		}

   }
}
