/*
 * Contract for getting the Source, a manager of a requested type, and the next application id.
 */
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.Database.Managers
{
  public interface ISourceManager
  {
    Source GetSource();
    T GetPartialManager<T>();
    int GetNextApplicationId();
  }
}
