namespace Gallerel.MonitoringAgent.LogFileParser.Models.Settings
{
    /// <summary>
    /// The name and application a configuration is checked by; the schema names its fields after these members.
    /// </summary>
    public interface IValidation
    {
        string Name { get; set; }
        int ApplicationId { get; set; }
    }
}
