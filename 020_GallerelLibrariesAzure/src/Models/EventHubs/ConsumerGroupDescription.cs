namespace Gallerel.Libraries.Azure.Models.EventHubs;

/// <summary>
/// Model that represents an Event Hub Consumer Group.
/// </summary>
public class ConsumerGroupDescription
{
    /// <summary>
    /// Gets or sets the Consumer Group name.
    /// </summary>
    public string Name { get; set; }
	/// <summary>
	/// Gets or sets the date when the Consumer group was first created.
	/// </summary>
	public string CreatedAt { get; set; }

	/// <summary>
	/// Gets or sets the last time the Consumer group was updated.
	/// </summary>
	public string UpdatedAt { get; set; }
}
