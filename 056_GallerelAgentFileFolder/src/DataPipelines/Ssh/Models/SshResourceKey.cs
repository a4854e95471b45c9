/*
 * Identifies an SSH resource by monitor type, application, category and configuration name. Keys
 * can be ordered with CompareTo, printed as a single delimited string and split back into their
 * four parts. The constructor and Deconstruct use the same parameter order.
 */
namespace Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;

/// <summary>
/// Represents a unique key for SSH resources based on connection parameters
/// </summary>
public sealed record SshResourceKey : IComparable<SshResourceKey>
{
   public SshResourceKey(string MonitorType, string ApplicationId, string CategoryId, string ConfigurationName)
   {
      this.MonitorType = MonitorType;
      this.ApplicationId = ApplicationId;
      this.CategoryId = CategoryId;
      this.ConfigurationName = ConfigurationName;
   }

   /// <summary>
   /// Monitor type identifier
   /// </summary>
   public string MonitorType { get; init; }

   /// <summary>
   /// Application identifier
   /// </summary>
   public string ApplicationId { get; init; }

   /// <summary>
   /// Category identifier
   /// </summary>
   public string CategoryId { get; init; }

   /// <summary>
   /// Configuration name
   /// </summary>
   public string ConfigurationName { get; init; }

   /// <summary>
   /// Orders field by field, ignoring case, and stops at the first field that differs; a null other
   /// sorts first. Example: ("ssh","1","2","Disk") and ("SSH","1","2","disk") compare as 0.
   /// </summary>
   public int CompareTo(SshResourceKey? other)
   {
      if (other is null) return 1;

      int result = string.Compare(MonitorType, other.MonitorType, StringComparison.OrdinalIgnoreCase);
      if (result != 0) return result;

      result = string.Compare(ApplicationId, other.ApplicationId, StringComparison.OrdinalIgnoreCase);
      if (result != 0) return result;

      result = string.Compare(CategoryId, other.CategoryId, StringComparison.OrdinalIgnoreCase);
      if (result != 0) return result;

      return string.Compare(ConfigurationName, other.ConfigurationName, StringComparison.OrdinalIgnoreCase);
   }

   public override string ToString()
   {
      // Joins the four parts with ">>>", e.g. "ssh>>>1>>>2>>>Disk".
      return $"{MonitorType}>>>{ApplicationId}>>>{CategoryId}>>>{ConfigurationName}";
   }

   /// <summary>
   /// Enables positional syntax such as var (type, app, category, name) = key.
   /// </summary>
   public void Deconstruct(out string MonitorType, out string ApplicationId, out string CategoryId, out string ConfigurationName)
   {
      MonitorType = this.MonitorType;
      ApplicationId = this.ApplicationId;
      CategoryId = this.CategoryId;
      ConfigurationName = this.ConfigurationName;
   }
}
