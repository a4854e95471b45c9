/*
 * Amount of a time unit that can be added to a date. Add does calendar arithmetic per unit, and
 * ToTimeSpan turns that result into a span measured from the current UTC time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config {
   [Serializable]
   public class TimeInterval {
      public TimeInterval() { }
      public int? TimeIntervalId { get; set; }
      [Required, Range(0, Int32.MaxValue)]
      public int Quantity { get; set; }
      [Required]
      public TimeUnit Unit { get; set; }
      public string Description { get; set; }
      public bool IsDeleted { get; set; }
      public string CreatedBy { get; set; }
      public DateTime Created { get; set; }
      public string ChangedBy { get; set; }
      public DateTime Changed { get; set; }

      /// <summary>
      /// Weeks become 7 × Quantity days, while Months and Years use calendar steps, so their length
      /// varies. An unknown Unit throws ArgumentException, and the Range annotation is not checked
      /// here.
      /// </summary>
      public DateTime Add(DateTime dt) {
         switch (this.Unit) {
            case TimeUnit.Seconds:
               return dt.AddSeconds(Quantity);
            case TimeUnit.Minutes:
               return dt.AddMinutes(Quantity);
            case TimeUnit.Hours:
               return dt.AddHours(Quantity);
            case TimeUnit.Days:
               return dt.AddDays(Quantity);
            case TimeUnit.Weeks:
               return dt.AddDays((int)(7 * Quantity));
            case TimeUnit.Months:
               return dt.AddMonths(Quantity);
            case TimeUnit.Years:
               return dt.AddYears(Quantity);
            default:
               throw new ArgumentException("TimeInterval has unknown TimeUnit");
         }
      }

      /// <summary>
      /// The result depends on today's date: 1 Months gives 31 days starting from March and 30 days
      /// starting from April.
      /// </summary>
      public TimeSpan ToTimeSpan() {
         DateTime now = DateTime.Now.ToUniversalTime();
         return Add(now) - now;
      }
   }
}
