using System.ComponentModel.DataAnnotations;

namespace Gallerel.Agent.PickupService.Core.Models;

/// <summary>
/// The Range limits apply only when the options are validated through data annotations. Setting the
/// values in code does not check them.
/// </summary>
public class BatchingConfiguration {
    /// <summary>
    ///    Capacity of the log event channel; at least 2 (default 5000)
    /// </summary>
    [Range(2, int.MaxValue, ErrorMessage = "ChannelCapacity must be at least 2.")]
    public int ChannelCapacity { get; set; } = 5000;

    /// <summary>
    /// The number of log processing consumers to run concurrently. (default 16)
    /// </summary>
    [Range(1, int.MaxValue, ErrorMessage = "LogProcessingConsumers must be at least 1.")]
    public int LogProcessingConsumers { get; set; } = 16;
}
