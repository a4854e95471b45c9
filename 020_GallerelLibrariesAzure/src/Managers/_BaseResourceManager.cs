  /*
   * Holds the subscription id, resource group and subscription name that derived managers use to
   * build request paths, on top of the base class's connection check. The shorter constructors
   * chain to the four-argument one, so any value they omit stays null.
   */
  using Gallerel.Libraries.Azure.Connections.Interfaces;

  namespace Gallerel.Libraries.Azure.Managers
  {
      public abstract class _BaseResourceManager : _BaseManager
      {
          internal string _subscriptionId;
          internal string _subscriptionName;
          internal string _resourceGroupName;

          public _BaseResourceManager(IAzureApiConnection azureApiConnection, string subscriptionId, string resourceGroup, string subscriptionName)
            : base(azureApiConnection)
          {
              _subscriptionId = subscriptionId;
              _resourceGroupName = resourceGroup;
              _subscriptionName = subscriptionName;
          }

          public _BaseResourceManager(IAzureApiConnection azureApiConnection, string subscriptionId, string resourceGroup)
            : this(azureApiConnection, subscriptionId, resourceGroup, null)
          {
              _subscriptionId = subscriptionId;
              _resourceGroupName = resourceGroup;
          }

          /// <summary>
          /// Assigning _subscriptionId after the chained call stores the same value again, while
          /// _resourceGroupName and _subscriptionName stay null.
          /// </summary>
          public _BaseResourceManager(IAzureApiConnection azureApiConnection, string subscriptionId)
            : this(azureApiConnection, subscriptionId, null, null)
          {
              _subscriptionId = subscriptionId;
          }
      }
  }
