/*
 * Adds a duration and an evaluation type to the switch-and-description settings.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public abstract class TimedEvaluationSettings : ConfigurableSettings
{
    #region Public Properties

    public int Duration { get; set; }

    public FreeEvaluationType EvaluationType { get; set; }

    #endregion
}
