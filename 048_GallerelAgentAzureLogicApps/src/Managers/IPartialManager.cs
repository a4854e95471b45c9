/*
 * A contract for a manager that supplies a partial list of resource application records.
 */
using Gallerel.Agent.AzureLogicApps.Models;
using ResourcesApplications = Gallerel.MonitoringAgent.Database.Models.ResourcesApplications;

using System.Collections.Generic;

namespace Gallerel.Agent.AzureLogicApps.Managers;

public interface IPartialManager
{
    List<ResourcesApplications> GetPartialSource();
}
