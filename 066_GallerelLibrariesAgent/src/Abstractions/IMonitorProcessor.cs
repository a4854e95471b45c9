using System;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Represents a IMonitorProcessor
/// </summary>
/// <typeparam name="T"></typeparam>
/// <typeparam name="SOURCETYPE"></typeparam>
public interface IMonitorProcessor<T, SOURCETYPE> : IDataProcessor<T, SOURCETYPE>
    where SOURCETYPE : System.Enum
{

    /// <summary>
    /// Gets the resources handled by this processor.
    /// </summary>
    ResourceCollection Resources { get; }

    /// <summary>
    /// Gets a value indicating whether the initial processing is complete.
    /// </summary>
    bool InitialProsessingComplete { get; }
}
