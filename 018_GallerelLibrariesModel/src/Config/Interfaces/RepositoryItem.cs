/*
 * Adds an artifact renaming, custom fields and custom metadata to the standard item. It also maps
 * each concrete repository class to its repository type, its id and its custom-metadata repository
 * type. GetItemType is the hub: GetItemId switches on its result and casts this to the matching
 * class to read that class's own id property. All mappings use exact type equality, so a class
 * derived from one of the nine listed types is not recognized and these methods throw
 * NotImplementedException for it. A new repository class needs a branch in all three methods.
 */
using System;

using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// Represents a configuration item that integrates repository concepts, including naming, custom fields, and metadata, for use in dynamic configuration scenarios.
/// </summary>
/// <remarks>RepositoryItem serves as a specialized configuration item, allowing for flexible extension through custom fields and metadata. The class is abstract and intended to be subclassed for specific use cases.
/// Example derived classes are Gallerel.Libraries.Model.Config.Logic.System.System, Integration, Service
/// </remarks>
public abstract class RepositoryItem : StandardItem, IRepositoryItem, ICustomMetaDataItem
{
    /// <summary>
    /// Gets or sets the custom artifact name used for organization and display.
    /// Based on a rename pattern from Application to Artifact.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Artifact Renaming")]
    [global::System.ComponentModel.DataAnnotations.StringLength(256)]
    public string ArtifactRenaming { get; set; }

    /// <summary>
    /// Gets or sets the collection of custom fields associated with the current entity.
    /// </summary>
    /// <remarks>Use this property to access or update additional data fields that are not part of the entity's standard schema.</remarks>
    public global::System.Collections.Generic.List<CustomField> CustomFields { get; set; }

    /// <summary>
    /// Gets or sets the collection of custom metadata objects associated with this item.
    /// </summary>
    public global::System.Collections.Generic.List<CustomMetaData> CustomMetaDatas { get; set; }

    /// <summary>
    /// Retrieves the repository type that corresponds to the underlying item type of the current instance.
    /// </summary>
    /// <returns>A <see cref="RepositoryTypes"/> value representing the type of repository associated with the current item: integration, service, system, message type, endpoint, contract, BPM, domain, or map.</returns>
    /// <exception cref="NotImplementedException">Thrown when the current item type does not have a corresponding repository type implementation.</exception>
    public RepositoryTypes GetItemType()
    {
        // GetType returns the runtime class, so the checks below see the concrete type even when
        // the call is made through a RepositoryItem reference.
        Type itemType = GetType();

        // The comparisons use == on types, not is. An instance whose class merely inherits from
        // Integration fails this test and every test below, and reaches the throw.
        if (itemType == typeof(Integration))
            return RepositoryTypes.Integration;
        if (itemType == typeof(Service))
            return RepositoryTypes.Service;
        // The class is written with its namespace so that it is not read as the System namespace.
        if (itemType == typeof(Config.System))
            return RepositoryTypes.System;
        if (itemType == typeof(MessageType))
            return RepositoryTypes.MessageType;
        if (itemType == typeof(EndPoint))
            return RepositoryTypes.EndPoint;
        if (itemType == typeof(Contract))
            return RepositoryTypes.Contract;
        if (itemType == typeof(BPM))
            return RepositoryTypes.BPM;
        if (itemType == typeof(Domain))
            return RepositoryTypes.Domain;
        // Mapify maps to the Map value, whose name differs from the class name.
        if (itemType == typeof(Mapify))
            return RepositoryTypes.Map;

        // Reached by any concrete class outside the nine above; the message carries the runtime
        // type so the unmapped class can be identified.
        throw new NotImplementedException($"Could not find any implementation for repository type ({itemType})!!");
    }

    /// <summary>
    /// Gets the unique identifier associated with the current item, based on its repository type.
    /// </summary>
    /// <remarks>The identifier returned depends on the repository type of the item. This method
    /// provides a unified way to access the item's unique ID without requiring the caller to know the item's
    /// specific type.</remarks>
    /// <returns>The unique identifier of the item.</returns>
    /// <exception cref="NotImplementedException">Thrown when the repository type is unrecognized.</exception>
    public override int? GetItemId()
    {
        // A type that GetItemType rejects throws there, before this switch runs. The default
        // branch below is reached only for an enum value with no case here.
        switch (GetItemType())
        {
            case RepositoryTypes.Integration:
                // Each cast targets the class that GetItemType matched exactly, so it matches the
                // runtime type. The id is returned as it is, including null when it is unset.
                return ((Integration)this).IntegrationId;
            case RepositoryTypes.Service:
                return ((Service)this).ServiceId;
            case RepositoryTypes.System:
                return ((Config.System)this).SystemId;
            case RepositoryTypes.MessageType:
                return ((MessageType)this).MessageTypeId;
            case RepositoryTypes.EndPoint:
                return ((EndPoint)this).EndPointId;
            case RepositoryTypes.Contract:
                return ((Contract)this).ContractId;
            case RepositoryTypes.BPM:
                return ((BPM)this).BPMId;
            case RepositoryTypes.Domain:
                return ((Domain)this).DomainId;
            case RepositoryTypes.Map:
                // The Map case reads MapId from Mapify, not a property named after the class.
                return ((Mapify)this).MapId;
            default:
                throw new NotImplementedException($"Could not find any implementation for repository type ({GetType()})");
        }
    }


    /// <summary>
    /// Retrieves the custom metadata repository type associated with the current item type.
    /// </summary>
    public CustomMetaDataRepositoryTypes GetCustomMetaDataRepositoryType()
    {
        // Repeats the exact-type mapping of GetItemType but returns the plural custom-metadata
        // values. Both lists must cover the same classes, or one method throws where the other
        // succeeds.
        Type instanceType = GetType();

        if (instanceType == typeof(Integration))
            return CustomMetaDataRepositoryTypes.Integrations;
        if (instanceType == typeof(Service))
            return CustomMetaDataRepositoryTypes.Services;
        if (instanceType == typeof(Config.System))
            return CustomMetaDataRepositoryTypes.Systems;
        if (instanceType == typeof(MessageType))
            return CustomMetaDataRepositoryTypes.MessageTypes;
        if (instanceType == typeof(EndPoint))
            return CustomMetaDataRepositoryTypes.EndPoints;
        if (instanceType == typeof(Contract))
            return CustomMetaDataRepositoryTypes.Contracts;
        if (instanceType == typeof(BPM))
            return CustomMetaDataRepositoryTypes.BPMs;
        if (instanceType == typeof(Domain))
            return CustomMetaDataRepositoryTypes.Domains;
        if (instanceType == typeof(Mapify))
            return CustomMetaDataRepositoryTypes.Maps;

        // Thrown for any class not listed above, including subclasses of the listed types.
        throw new NotImplementedException($"Could not find any implementation for repository type ({instanceType})!!");
    }
}
