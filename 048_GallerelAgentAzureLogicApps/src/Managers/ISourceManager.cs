using Gallerel.Libraries.Contracts.DataContracts;

using System.ServiceModel;

namespace Gallerel.Agent.AzureLogicApps.Managers;

/// <summary>
/// Interface used to abstract away <see cref="SourceManager"/> from consumers.
/// </summary>
public interface ISourceManager
{
    /// <summary>
    /// Returns the <see cref="Source"/> object.
    /// </summary>
    /// <returns>A <see cref="Source"/> object.</returns>
    Source GetSource();

    /// <summary>
    /// Returns the partial manager of the given type.
    /// </summary> 
    /// <typeparam name="T">Type of manager to get partial source from.</typeparam>
    /// <returns>The partial manager of type <typeparamref name="T"/>.</returns>
    T GetPartialManager<T>();

    /// <summary>
    /// Gives the next id to assign to an application; the contract itself says nothing about
    /// persistence or concurrent callers.
    /// </summary>
    int GetNextApplicationId();
}
