using Flurl;
using Newtonsoft.Json;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.EventHubs;
using Gallerel.Libraries.Azure.Models.EventHubs.Namespaces;
using System.Text.RegularExpressions;
using System.Xml;

namespace Gallerel.Libraries.Azure.Managers;

/// <summary>
/// Represents a manager for Azure Event Hub operations with the primary role of facilitating interactions between the application and Azure Event Hub.
/// This class is part of the Gallerel.Libraries.Azure.Managers namespace.
/// It encapsulates functionalities such as listing, retrieving, and detailing Event Hubs and their configurations, 
/// leveraging the Azure API connection. 
/// Use the provided methods to perform operations like retrieving a list of Event Hubs (GetList), fetching namespaces (GetEventHubNamespaces), 
/// detailing a specific namespace (GetEventHubNamespace), accessing Event Hubs (GetEventHubs), fetching details of a specific Event Hub (GetEventHub), 
/// to send messages to Event Hub (SendToEventHub), and retrieving partitions (GetPartitions).
/// Extend this class to customize or enhance Azure Event Hub interaction features.
/// </summary>
public class EventHubManager : _BaseResourceManager
{
    public EventHubManager(
        IAzureApiConnection azureApiConnection,
        string subscriptionId,
        string resourceGroup) : base(
        azureApiConnection,
           subscriptionId,
           resourceGroup)
    {
    }




    /// <summary>
    /// Parses the Atom feed returned by the Service Bus runtime endpoint. It throws
    /// ApiResponseException when the connection reports an exception, and it returns an empty list
    /// when the body holds no matching entries.
    /// </summary>
    internal List<RuntimeMetadataRoot> GetList(Url url)
    {
        var runtimeMetadataRoots = new List<RuntimeMetadataRoot>();

        var response = _azureApiConnection.EventHub.HttpGet(url);

        if (response.Exception is not null)
        {
            throw new ApiResponseException(response);
        }

        var xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(response.Body);

        if (xmlDoc.HasChildNodes)
        {
            XmlNamespaceManager xmlns = new XmlNamespaceManager(xmlDoc.NameTable);
            xmlns.AddNamespace("atom", "http://www.w3.org/2005/Atom");
            xmlns.AddNamespace("connect", "http://schemas.microsoft.com/netservices/2010/10/servicebus/connect");

            // The "atom" and "connect" prefixes must be registered on the manager before this
            // query runs. Without them, SelectNodes throws on an undeclared prefix and can never
            // match the namespaced elements.
            XmlNodeList elemList = xmlDoc.SelectNodes("//atom:entry/atom:content/connect:PartitionDescription", xmlns);

            // Each PartitionDescription element is converted to JSON and then bound, so
            // RuntimeMetadataRoot has to mirror the JSON shape that Newtonsoft builds from the
            // XML, with the element name as its root property.
            for (var i = 0; i < elemList.Count; i++)
            {
                string xmlString = JsonConvert.SerializeXmlNode(elemList[i]);
                runtimeMetadataRoots.Add(JsonConvert.DeserializeObject<RuntimeMetadataRoot>(xmlString));
            }
        }
        return runtimeMetadataRoots;
    }

    /// <summary>
    /// Builds one ConsumerGroupDescription for each Atom entry. The entry title is used as the
    /// group name, and the dates are copied as raw strings without being parsed.
    /// </summary>
    internal List<ConsumerGroupDescription> GetConsumerGroupsList(Url url)
    {
        var partitionList = new List<ConsumerGroupDescription>();

        var response = _azureApiConnection.EventHub.HttpGet(url);

        if (response.Exception is not null)
        {
            throw new ApiResponseException(response);
        }

        var xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(response.Body);

        if (xmlDoc.HasChildNodes)
        {
            XmlNamespaceManager xmlns = new XmlNamespaceManager(xmlDoc.NameTable);
            xmlns.AddNamespace("atom", "http://www.w3.org/2005/Atom");

            XmlNodeList elemList = xmlDoc.SelectNodes("//atom:entry", xmlns);

            for (var i = 0; i < elemList.Count; i++)
            {
                XmlNode createdDateNode = null;
                XmlNode updatedDateNode = null;
                var title = "";
                var created = "";
                var updated = "";

                //Get property nodes
                var entryNode = elemList[i];

                if (entryNode is not null)
                {
                    // The indexer looks up children by local name in the default namespace. If an
                    // entry has no title or content in that form, Name or the dates stay empty
                    // strings and the entry is still added.
                    var titleNode = entryNode["title"];
                    if (titleNode is not null)
                    {
                        title = titleNode.InnerText;
                    }

                    var contentNode = entryNode["content"];
                    if (contentNode is not null)
                    {
                        // GetElementsByTagName matches on the qualified name and returns an empty
                        // list when nothing matches, so indexing [0] gives null rather than
                        // throwing. The null checks below depend on that behaviour.
                        createdDateNode = contentNode.GetElementsByTagName("CreatedAt")[0];
                        updatedDateNode = contentNode.GetElementsByTagName("UpdatedAt")[0];
                    }

                    if (createdDateNode is not null)
                    {
                        created = createdDateNode.InnerText;
                    }

                    if (updatedDateNode is not null)
                    {
                        updated = updatedDateNode.InnerText;
                    }

                    partitionList.Add(new ConsumerGroupDescription { Name = title, CreatedAt = created, UpdatedAt = updated });

                }

            }
        }
        return partitionList;
    }

    /// <summary>
    /// Get Event Hub Namespaces
    /// https://learn.microsoft.com/en-us/rest/api/eventhub/operation-groups?view=rest-eventhub-2022-01-01-preview
    /// </summary>
    /// <param name="excludeFilters"></param>
    /// <returns></returns>
    public List<Namespace> GetEventHubNamespaces(List<string> excludeFilters = null)
    {
        var url = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.EventHub/namespaces";

        var eventHubNamespaces = GetList<Namespace>(url, ApiVersion.V_2021_06_01_preview);

        // When the list is null or empty, or when there are no filters, the list from GetList is
        // returned unchanged. In every other case a new filtered list is returned.
        if (eventHubNamespaces != null && eventHubNamespaces.Count > 0 && excludeFilters is not null && excludeFilters.Count > 0)
        {
            // Using LINQ to  filter namespaces based on excludeFilters
            var filteredNamespaces = new List<Namespace>();

            foreach (var item in eventHubNamespaces)
            {
                // Each filter is treated as a regular expression, not an exact name, so a filter
                // like "test" also excludes "mytest-ns". An invalid pattern throws
                // ArgumentException.
                if (excludeFilters is not null && !excludeFilters.Any(x => Regex.IsMatch(item.Name, x)!))
                {
                    filteredNamespaces.Add(item);
                }
            }

            return filteredNamespaces;
        }
        else
        {
            return eventHubNamespaces;
        }
    }

    /// <summary>
    /// Get Event Hub Namespace detail
    /// https://learn.microsoft.com/en-us/rest/api/eventhub/namespaces/get?view=rest-eventhub-2022-01-01-preview&tabs=HTTP#namespace
    /// </summary>
    /// <param name="eventHubNamespace"></param>
    /// <returns></returns>
    public Namespace GetEventHubNamespace(string eventHubNamespace)
    {
        var url = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.EventHub/namespaces/{eventHubNamespace}";

        var eventHubNamespaces = Get<Namespace>(url, ApiVersion.V_2021_06_01_preview);

        return eventHubNamespaces;
    }

    /// <summary>
    /// Get EventHubs
    /// https://learn.microsoft.com/en-us/rest/api/eventhub/operation-groups?view=rest-eventhub-2021-11-01#eventhubs
    /// </summary>
    /// <param name="eventHubNamespaceName">Event Hub Namespace</param>
    /// <param name="excludeFilters">Filters to exclude EventHubs</param>
    /// <returns></returns>
    public List<EventHub> GetEventHubs(string eventHubNamespaceName, List<string> excludeFilters = null)
    {
        var url = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.EventHub/namespaces/{eventHubNamespaceName}/eventhubs";

        var eventHubs = GetList<EventHub>(url, ApiVersion.V_2021_11_01);

        if (eventHubs != null && eventHubs.Count > 0 && excludeFilters is not null && excludeFilters.Count > 0)
        {
            // Using LINQ to  filter EventHubs based on excludeFilters
            var filteredEventHubs = new List<EventHub>();

            foreach (var item in eventHubs)
            {
                // As with namespaces, any filter whose regex matches anywhere in the hub name
                // excludes that hub.
                if (excludeFilters is not null && !excludeFilters.Any(x => Regex.IsMatch(item.Name, x)!))
                {
                    filteredEventHubs.Add(item);
                }
            }

            return filteredEventHubs;
        }
        else
        {
            return eventHubs;
        }
    }

    /// <summary>
    /// Get detail on an Event Hub
    /// https://learn.microsoft.com/en-us/rest/api/eventhub/event-hubs/get?view=rest-eventhub-2021-11-01&tabs=HTTP#eventhub
    /// </summary>
    /// <param name="eventHubNamespace">Namespace</param>
    /// <param name="name">Name of EventHub</param>
    /// <returns></returns>
    public EventHub GetEventHub(string eventHubNamespace, string name)
    {
        var url = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.EventHub/namespaces/{eventHubNamespace}/eventhubs/{name}";

        var eventHub = Get<EventHub>(url, ApiVersion.V_2021_11_01);

        return eventHub;
    }

    /// <summary>
    /// Get Partitions for Runtime Event Hub
    /// Not part of the public API, See: https://stackoverflow.com/questions/70244830/get-event-hub-partitions-list
    /// </summary>
    /// <param name="eventHubNamespace">The Namespace</param>
    /// <param name="eventHubPath">The Name of EventHub</param>
    /// <param name="consumergroupName">Consumergroup name, default is $Default.</param>
    /// <returns></returns>
    public List<PartitionDescription> GetPartitions(
        string eventHubNamespace,
        string eventHubPath,
        string consumergroupName = "$Default")
    {
        var server = GetEventHubPathUrl(eventHubNamespace, eventHubPath);
        // The false argument on each segment stops Flurl from encoding reserved characters. A
        // group name such as "$Default" is appended exactly as given.
        server.AppendPathSegment("consumergroups", false);
        server.AppendPathSegment(consumergroupName, false);
        server.AppendPathSegment("partitions", false);
        // The timeout and api-version query parameters target the Service Bus runtime REST
        // endpoint on the namespace host. The management API version used elsewhere in this class
        // does not apply here.
        server.QueryParams.Add("timeout", 60);
        server.QueryParams.Add("api-version", "2015-01");

        // Each root is unwrapped to its PartitionDescription. A root whose description did not
        // bind contributes a null item.
        var partitions = GetList(server).Select(x => x.PartitionDescription).ToList();

        return partitions;
    }

    /// <summary>
    /// Get ConsumersGroup
    /// Not part of the public API, See: https://stackoverflow.com/questions/70244830/get-event-hub-partitions-list
    /// </summary>
    /// <param name="eventHubNamespace">Namespace</param>
    /// <param name="eventHubPath">Name of the EventHub</param>
    /// <returns></returns>
    public List<ConsumerGroupDescription> GetConsumersGroup(
        string eventHubNamespace,
        string eventHubPath)
    {
        var server = GetEventHubPathUrl(eventHubNamespace, eventHubPath);
        server.AppendPathSegment("consumergroups", false);
        server.QueryParams.Add("timeout", 60);
        server.QueryParams.Add("api-version", "2015-01");

        var groups = GetConsumerGroupsList(server);

        return groups;
    }

    /// <summary>
    /// Send message to EventHub
    /// </summary>
    /// <param name="eventHubNamespace">Namespace</param>
    /// <param name="eventHubPath">Name of EventHub</param>
    /// <param name="body">Message body</param>
    public bool SendToEventHub(string eventHubNamespace, string eventHubPath, string body)
    {
        var url = GetEventHubPathUrl(eventHubNamespace, eventHubPath);
        url.AppendPathSegment("messages", false);
        url.QueryParams.Add("timeout", 60);
        url.QueryParams.Add("api-version", "2014-01");

        var response = _azureApiConnection.EventHub.HttpPost(url, body);

        // Both 201 and 200 are counted as success. Any other status throws, so this method never
        // returns false.
        if (response.StatusCode == System.Net.HttpStatusCode.Created || response.StatusCode == System.Net.HttpStatusCode.OK)
        {
            return true;
        }

        throw new ApiResponseException(response);
    }

    // Get Url to EventHubPath
    static Url GetEventHubPathUrl(string eventHubNamespace, string eventHubPath)
    {
        var url = new Url($"https://{eventHubNamespace}.servicebus.windows.net/{eventHubPath}/");
        return url;
    }
}
