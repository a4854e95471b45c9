/*
 * Keeps an in-memory collection of Boomi molecule resources current from monitoring messages.
 * ProcessAsync routes each message: a delete goes to HandleResourceDeletion, and anything else
 * goes through GetResource, which builds a Resource from Atom or MoleculeCluster data, and then
 * into AddOrUpdate. Three dictionaries hold the shared state: a primary index by name, application
 * and category; a resource-id index pointing to primary keys; and a molecule-name-to-environment
 * map. Atom messages fill the environment map, and cluster messages and deletions read it, so a
 * cluster update only finds its atom-created entry if an atom message for that name came first.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Models;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Processors;

/// <summary>
/// Handles only SourceType.Molecule messages, as HandledType states.
/// </summary>
public class BoomiMoleculeProcessor
    : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly ILogger<BoomiMoleculeProcessor> _logger;

    public SourceType HandledType => SourceType.Molecule;
    /// <summary>
    /// Set to true the first time a message carries InitialCollectionComplete, and never reset
    /// here.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; } = false;
    /// <summary>
    /// Every value in _resourceIndex is the same instance held here, which is what lets AddOrUpdate
    /// replace entries by reference.
    /// </summary>
    public ResourceCollection Resources { get; } = new();

    // Index for fast lookup by Name + Application + CategoryId
    private readonly Dictionary<ResourceKey, Resource> _resourceIndex = new();

    // Secondary index for lookup by resourceId
    private readonly Dictionary<string, ResourceKey> _resourceIdIndex = new();

    // Track which environment each molecule belongs to
    private readonly Dictionary<string, string?> _moleculeEnvironmentMap = new();

    public BoomiMoleculeProcessor(
        CategoryTypeService categoryTypes,
        ILogger<BoomiMoleculeProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    /// <summary>
    /// Runs synchronously and always returns a completed task; any exception is logged and
    /// swallowed, so one bad message does not stop the rest.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            BoomiMonitoringUnionType? boomiData = message.BoomiMonitoringType;

            if (boomiData != null)
            {
                // A message flagged InitialCollectionComplete acts only as a marker: no delete or
                // add happens for it, even if it carries atom or molecule data.
                if (!boomiData.InitialCollectionComplete)
                {
                    if (boomiData.Delete)
                    {
                        // Handle resource deletion
                        HandleResourceDeletion(message);
                    } else
                    {
                        (Resource resource, string resourceId) = GetResource(message, token);

                        // GetResource throws when the message has neither Atom nor Molecule; the
                        // catch below turns that into a logged error.
                        AddOrUpdate(resource, resourceId);
                    }
                } else
                {
                    InitialProsessingComplete = true;
                    _logger.LogDebug("Boomi Molecule: Initial processing complete flag set");
                }
            } else
            {
                _logger.LogWarning("Received message with null BoomiMonitoringType");
            }
        } catch (Exception ex)
        {
            // Extract molecule name for error context
            string resourceName = message?.BoomiMonitoringType?.Molecule?.Name ?? "unknown";
            string accountName = message?.BoomiMonitoringType?.AccountName ?? "unknown";

            _logger.LogError(ex,
                "Error processing Molecule resource '{ResourceName}' from Account '{AccountName}' - skipping this resource and continuing.",
                resourceName,
                accountName);

            // Don't rethrow - allow processing to continue with other resources
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Tries the resource id first, then falls back to a key rebuilt from the molecule name,
    /// account name and molecule category. The fallback key uses the bare account name as
    /// Application, so it matches only resources stored with that Application, not atom-created
    /// ones like "Sales/Prod".
    /// </summary>
    private void HandleResourceDeletion(MonitorUnionType message)
    {
        BoomiMonitoringUnionType? boomiData = message.BoomiMonitoringType;
        if (boomiData == null)
        {
            _logger.LogWarning("Received deletion message with null BoomiMonitoringType");

            return;
        }

        // Try to find resource by resourceId if available
        if (!string.IsNullOrEmpty(boomiData.ResourceId))
        {
            // Both lookups must succeed; an id whose primary entry is already gone removes nothing
            // and only logs at debug level.
            if (_resourceIdIndex.TryGetValue(boomiData.ResourceId, out ResourceKey? key) &&
                _resourceIndex.TryGetValue(key, out Resource? existingResource))
            {
                Resources.Remove(existingResource);

                _resourceIndex.Remove(key);

                _resourceIdIndex.Remove(boomiData.ResourceId);

                // The environment map is keyed by molecule name alone, so this drops the entry for
                // that name whatever the account.
                _moleculeEnvironmentMap.Remove(key.Name);

                _logger.LogInformation(
                    "Boomi: Removed Molecule '{ResourceName}' (ResourceId: {ResourceId}) from Application '{Application}'",
                    key.Name,
                    boomiData.ResourceId,
                    key.Application);
            } else
            {
                _logger.LogDebug(
                    "Boomi: Molecule with ResourceId '{ResourceId}' not found in index (may have already been removed)",
                    boomiData.ResourceId);
            }
        } else
        {
            // Fallback: try to construct key from monitoring data
            if (boomiData.Molecule != null && boomiData.AccountName != null)
            {
                // This must be the same category id AddOrUpdate used, or the rebuilt key will
                // never match.
                int moleculeTypeId = _categoryTypes.Molecule.CategoryId;
                var key = new ResourceKey(
                    boomiData.Molecule.Name,
                    boomiData.AccountName,
                    moleculeTypeId);

                if (_resourceIndex.TryGetValue(key, out Resource? existingResource))
                {
                    Resources.Remove(existingResource);

                    _resourceIndex.Remove(key);

                    // Clean up secondary index
                    string? environmentName = GetEnvironmentNameForMolecule(boomiData.Molecule.Name);

                    // The environment name looked up just above must be read before the map entry
                    // is removed, because the id is rebuilt from it.
                    _resourceIdIndex.Remove(ResourceIdHelper.ForMolecule(boomiData.AccountId, environmentName, boomiData.Molecule.Name));

                    // Clean up environment mapping
                    _moleculeEnvironmentMap.Remove(boomiData.Molecule.Name);

                    _logger.LogInformation(
                        "Boomi: Removed Molecule '{ResourceName}' from Account '{AccountName}'",
                        boomiData.Molecule.Name,
                        boomiData.AccountName);

                    // Returning here skips the warning below; reaching it means Molecule or
                    // AccountName was null, or no entry matched the rebuilt key.
                    return;
                }
            }

            _logger.LogWarning(
                "Received deletion message but could not identify Molecule resource to delete (ResourceId: {ResourceId})",
                boomiData.ResourceId ?? "null");
        }
    }

    /// <summary>
    /// Atom data takes precedence when both Atom and Molecule are set. The message's
    /// BoomiMonitoringType is assumed non-null because ProcessAsync checks it before calling.
    /// </summary>
    private (Resource Resource, string resourceId) GetResource(MonitorUnionType message, CancellationToken token)
    {
        BoomiMonitoringUnionType boomiData = message.BoomiMonitoringType!;

        if (boomiData.Atom != null)
        {
            Resource resource = GetResourceFromAtom(boomiData);

            // GetResourceFromAtom has already stored this environment in the map, so this id
            // matches the one a later cluster message rebuilds from the map.
            return (resource, ResourceIdHelper.ForMolecule(boomiData.AccountId, boomiData.Atom.Environment?.Name, boomiData.Atom.Name));
        }

        if (boomiData.Molecule != null)
        {
            Resource resource = GetResourceFromMoleculeCluster(boomiData);

            // The environment comes from the map, so it is null if no atom message for this name
            // was seen or if that atom had no environment.
            return (resource, ResourceIdHelper.ForMolecule(boomiData.AccountId, GetEnvironmentNameForMolecule(boomiData.Molecule.Name), boomiData.Molecule.Name));
        }

        throw new InvalidOperationException("GetResource called with no Atom or Molecule data");
    }

    /// <summary>
    /// Besides building the resource, this records the atom's environment name, or null if it is
    /// detached, for later cluster and delete messages.
    /// </summary>
    private Resource GetResourceFromAtom(BoomiMonitoringUnionType boomiData)
    {
        Atom atom = boomiData.Atom!;

        int moleculeTypeId = _categoryTypes.Molecule.CategoryId;

        // Track environment for this molecule
        _moleculeEnvironmentMap[atom.Name] = atom.Environment?.Name;

        // Evaluate status and build log text
        (ResourceStatusCodeDto statusCode, string logText) = EvaluateMoleculeStatus(atom);

        // For example, account "Sales" with environment "Prod" gives "Sales/Prod"; with no
        // environment it gives "Sales/Detached".
        string application = atom.Environment == null
            ? boomiData.AccountName + "/Detached"
            : boomiData.AccountName + "/" + atom.Environment.Name;

        // ErrorCode is 1 for both WARNING and ERROR, because it only tests for a status other than
        // OK.
        Resource resource = new()
        {
            Application = application,
            ApplicationDescription = "Boomi Account: " + boomiData.AccountName,
            CategoryId = moleculeTypeId,
            Name = atom.Name,
            Description = $"Molecule ID: {atom.Id}",
            StatusCode = statusCode,
            LogText = DetailsText(logText, atom.Status, atom.HostName, atom.DateInstalled, atom.CurrentVersion, null),
            ErrorCode = statusCode != ResourceStatusCodeDto.OK ? 1 : 0
        };

        return resource;
    }

    /// <summary>
    /// Builds an update for an existing molecule from cluster data. It reuses the Application of
    /// the entry stored under the same resource id, so the primary key matches the atom-created
    /// entry and AddOrUpdate replaces it instead of adding a second one.
    /// </summary>
    private Resource GetResourceFromMoleculeCluster(BoomiMonitoringUnionType boomiData)
    {
        MoleculeCluster moleculeCluster = boomiData.Molecule!;

        int moleculeTypeId = _categoryTypes.Molecule.CategoryId;

        // Evaluate status and build log text
        (ResourceStatusCodeDto statusCode, string logText) = EvaluateClusterNodeStatus(moleculeCluster);

        // The resource ID the atom message stored for this molecule
        string resourceId = ResourceIdHelper.ForMolecule(boomiData.AccountId, GetEnvironmentNameForMolecule(moleculeCluster.Name), moleculeCluster.Name);

        // Try lookup in index using the resource ID (slow-delta polls often lack Environment data)
        string application;
        // If the id is unknown, Application falls back to the bare account name, or to an empty
        // string when that is null.
        if (_resourceIdIndex.TryGetValue(resourceId, out ResourceKey? key))
        {
            // Use the application name from the existing resource to avoid duplication
            application = key.Application;
            _logger.LogDebug(
                "MoleculeCluster update: Preserving existing Application name '{Application}' for molecule '{MoleculeName}'",
                application,
                moleculeCluster.Name);
        } else
        {
            // Fallback: if no existing resource found, use the account name as application
            application = boomiData.AccountName ?? string.Empty;
            _logger.LogDebug(
                "MoleculeCluster: No existing resource found for molecule '{MoleculeName}', using AccountName as Application",
                moleculeCluster.Name);
        }

        // Passing the cluster nodes makes DetailsText append the node details section.
        var resource = new Resource
        {
            Application = application,
            ApplicationDescription = "Boomi Account: " + boomiData.AccountName,
            CategoryId = moleculeTypeId,
            Name = moleculeCluster.Name,
            Description = $"Molecule ID: {moleculeCluster.Id}",
            StatusCode = statusCode,
            LogText = DetailsText(logText, moleculeCluster.Status, moleculeCluster.HostName, moleculeCluster.DateInstalled, moleculeCluster.CurrentVersion, moleculeCluster.Cluster?.Node),
            ErrorCode = statusCode != ResourceStatusCodeDto.OK ? 1 : 0
        };

        return resource;
    }

    /// <summary>
    /// The LogText the Molecule details read: "Status:" first, the other "Key: value" lines and the
    /// rating, then the cluster's nodes after "Node Details:" as "- host (node id): STATUS - problem".
    /// </summary>
    private static string DetailsText(string rating, string? status, string? hostName, DateTimeOffset installed, string? version, List<Node>? nodes) =>
        string.Join('\n', new[] { $"Status: {status}", $"Hostname: {hostName}", $"Installed: {installed:u}", $"Version: {version}", rating }
            .Concat(nodes is { Count: > 0 } ? nodes.Select(n => $"- {n.HostName} ({n.NodeId}): {n.Status}" + (string.IsNullOrEmpty(n.ClusterProblem) ? "" : $" - {n.ClusterProblem}")).Prepend("Node Details:") : [])
            .Where(line => line.Length > 0));

    /// <summary>
    /// Returns null both when the name was never mapped and when its atom had no environment;
    /// callers cannot tell these apart.
    /// </summary>
    private string? GetEnvironmentNameForMolecule(string moleculeName)
    {
        // Try to get environment name from tracked mapping
        return _moleculeEnvironmentMap.TryGetValue(moleculeName, out string? envName)
            ? envName
            : null;
    }

    /// <summary>
    /// Detached is checked first, so a detached atom that is also offline is rated WARNING, not
    /// ERROR. The status check is case-insensitive, and a null status counts as offline.
    /// </summary>
    private (ResourceStatusCodeDto StatusCode, string LogText) EvaluateMoleculeStatus(Atom atom)
    {
        // Evaluate status: Detached
        if (atom.Environment == null)
        {
            return (ResourceStatusCodeDto.WARNING, "Atom is Detached");
        }

        // Evaluate status: Offline
        if (!string.Equals(atom.Status, "online", StringComparison.OrdinalIgnoreCase))
        {
            return (ResourceStatusCodeDto.ERROR, "Atom is Offline");
        }

        // Status: OK
        return (ResourceStatusCodeDto.OK, string.Empty);
    }

    /// <summary>
    /// Rates the cluster ERROR only when every node is STOPPING. With nodes STOPPING and RUNNING
    /// the result is OK, and a missing or empty node list is also OK.
    /// </summary>
    private (ResourceStatusCodeDto StatusCode, string LogText) EvaluateClusterNodeStatus(MoleculeCluster molecule)
    {
        // Evaluate status from Cluster.Node statuses
        // If all nodes are STOPPING, the molecule is in error
        if (molecule.Cluster?.Node == null || molecule.Cluster.Node.Count == 0)
        {
            // No cluster information available, default to OK
            return (ResourceStatusCodeDto.OK, string.Empty);
        }

        List<Node> nodes = molecule.Cluster.Node;

        // Check if all nodes are in STOPPING state
        bool allNodesStopping = nodes.TrueForAll(n => string.Equals(n.Status, "STOPPING", StringComparison.OrdinalIgnoreCase));
        if (allNodesStopping)
        {
            return (ResourceStatusCodeDto.ERROR, "All node status are not running");
        }

        return (ResourceStatusCodeDto.OK, string.Empty);
    }

    /// <summary>
    /// Looks up the key built from Name, Application and CategoryId. A hit replaces the stored
    /// instance in Resources by reference and repoints both indexes. A miss adds a new entry, so
    /// the same molecule under a different Application, such as "Sales" and "Sales/Prod", gets two
    /// entries.
    /// </summary>
    private void AddOrUpdate(Resource resource, string resourceId)
    {
        var key = new ResourceKey(resource.Name, resource.Application, resource.CategoryId);

        if (_resourceIndex.TryGetValue(key, out Resource? existingResource))
        {
            // Update existing using indexed reference
            Resources.AddOrReplace(resource, r => ReferenceEquals(r, existingResource));

            // Update index to point to new resource
            _resourceIndex[key] = resource;

            // Ensure resourceId is tracked in secondary index
            _resourceIdIndex[resourceId] = key;

            _logger.LogDebug(
               "Updated Molecule resource: Name='{Name}', Account='{Account}', Status={Status}",
               resource.Name,
               resource.Application,
               resource.StatusCode);
        } else
        {
            // Add new and update index
            Resources.Add(resource);
            // Both indexes are written together with Resources so that deletion by id or by key
            // finds the same instance.
            _resourceIndex[key] = resource;
            _resourceIdIndex[resourceId] = key;
            _logger.LogDebug(
                "Added NEW Molecule resource: Name='{Name}', Account='{Account}', Status={Status}",
                resource.Name,
                resource.Application,
                resource.StatusCode);
        }
    }
}
