/*
 * Named group of TimeInterval entries with a detailed time search flag, an IsDeleted flag and
 * audit fields. It is plain data with no behavior.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config {
   [Serializable]
   public class TimeIntervalConfig {
      public TimeIntervalConfig() { }
      public int? TimeIntervalConfigId { get; set; }      
      public string Name { get; set; }
      public string Description { get; set; }
      public bool AllowDetailedTimeSearch { get; set; }
      public bool IsDeleted { get; set; }
      public IList<TimeInterval> TimeIntervals { get; set; }
      public string CreatedBy { get; set; }
      public DateTime Created { get; set; }
      public string ChangedBy { get; set; }
      public DateTime Changed { get; set; }
   }
}
