/*
 * Holds integer warning and error duration thresholds, with -1 named as disabled.
 */
namespace Gallerel.Agent.Database.Settings.Database.Base;

public class Duration
{
    public const   int DURATION_DISABLED = -1;
    public int DurationWarning { get; set; }
    public int DurationError { get; set; }
}
