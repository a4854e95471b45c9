namespace Gallerel.Agent.NonEvents.Models.Settings.Interfaces;

/// <summary>
///     Contract for configurations that support clearance and persist their state in a long term
///     data store (database or file). Adds <see cref="ClearTime" /> on top of
///     <see cref="IIdentifiedConfiguration" />.
/// </summary>
public interface IClearableConfiguration : IIdentifiedConfiguration
{
    /// <summary>
    ///     The configured clearance time for this monitoring instance.
    ///     Configurations that persist their state must decorate the property that stores
    ///     this value with <see cref="Gallerel.Agent.NonEvents.Models.Settings.ClearTimeAttribute" />.
    ///     This is done in:
    ///     <see cref="Gallerel.Agent.NonEvents.Models.Settings.JSonConfiguration" />
    ///     <see cref="Gallerel.Agent.NonEvents.Models.Settings.SqlConfiguration" />
    ///     <see cref="Gallerel.Agent.NonEvents.Models.Settings.FileSystemConfiguration" />
    ///     The service layer can then discover the marked
    ///     property generically (<see cref="Gallerel.Agent.NonEvents.Services.AgentMessageSender.Send(Gallerel.Libraries.Agent.Models.LongWriteMessage, Gallerel.Agent.NonEvents.Models.Messages.MonitorAgentApiMessageWrapper, Gallerel.Agent.NonEvents.Abstractions.IAgentLogger)" />, <see cref="Gallerel.Agent.NonEvents.Default_AgentConfiguration.WriteAllStatesBeforeEfterClear" />)
    ///     by look at attibutes using reflection.
    /// </summary>
    DateTimeOffset? ClearTime { get; }
}
