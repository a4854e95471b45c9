using Gallerel.Libraries.Api;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns;

namespace Gallerel.Libraries.Azure.Managers;

/// <summary>
///
/// </summary>
public class CosmosDBManager : _BaseResourceManager
{
    /// <summary>
    ///
    /// </summary>
    /// <param name="azureConnectionManager"></param>
    /// <param name="subscriptionId"></param>
    public CosmosDBManager(IAzureApiConnection azureConnectionManager, string subscriptionId) : base(azureConnectionManager, subscriptionId)
    {
    }
}
