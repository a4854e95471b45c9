/*
 * Base for repository entities, adding artifact-renaming text, custom fields and custom metadata
 * to the name, description, web site, active and soft-delete fields. Three methods classify an
 * instance by its exact runtime type. GetItemType maps it to a RepositoryTypes value, GetItemId
 * switches on that value to read the matching id property, and GetCustomMetaDataRepositoryType
 * maps it to the plural metadata category. All three cover the same nine types, so a new
 * repository type has to be added to each one, or the methods it is missing from throw
 * NotImplementedException.
 */
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.Libraries.Model.Config.Interfaces;

public abstract class RepositoryItem : StandardItem, IRepositoryItem
{
    /// <summary>
    /// How to replace artifacts in Path (element nn).
    /// </summary>
    [Display(Name = "Artifact Renaming")]
    [StringLength(256)]
    public string ArtifactRenaming { get; set; }
    /// <summary>
    /// CustomFields and CustomMetaDatas have no initializer and stay null until assigned.
    /// </summary>
    public List<CustomField> CustomFields { get; set; }
    public List<CustomMetaData> CustomMetaDatas { get; set; }

    /// <summary>
    /// Exact type equality means a subclass of, say, Service matches no branch and throws, and no
    /// two checks can match the same instance.
    /// </summary>
    public RepositoryTypes GetItemType()
    {
        var type = GetType();

        if (type == typeof(Integration))
            return RepositoryTypes.Integration;
        if (type == typeof(Service))
            return RepositoryTypes.Service;
        if (type == typeof(System))
            return RepositoryTypes.System;
        if (type == typeof(MessageType))
            return RepositoryTypes.MessageType;
        if (type == typeof(EndPoint))
            return RepositoryTypes.EndPoint;
        if (type == typeof(Contract))
            return RepositoryTypes.Contract;
        if (type == typeof(BPM))
            return RepositoryTypes.BPM;
        if (type == typeof(Domain))
            return RepositoryTypes.Domain;
        if (type == typeof(Mapify))
            return RepositoryTypes.Map;

        throw new NotImplementedException($"Could not find any implementation for repository type ({type})!!");
    }

    /// <summary>
    /// Goes through GetItemType first, so an unsupported type throws there, with that method's
    /// message, before the switch runs.
    /// </summary>
    public override int? GetItemId()
    {
        var repositoryType = GetItemType();

        switch (repositoryType)
        {
            case RepositoryTypes.Integration:
                // Each cast succeeds because GetItemType returns a given value only when the
                // runtime type is exactly the class cast to here.
                var integration = (Integration)this;
                return integration.IntegrationId;
            case RepositoryTypes.Service:
                var service = (Service)this;
                return service.ServiceId;
            case RepositoryTypes.System:
                var system = (System)this;
                return system.SystemId;
            case RepositoryTypes.MessageType:
                var messageType = (MessageType)this;
                return messageType.MessageTypeId;
            case RepositoryTypes.EndPoint:
                var endPoint = (EndPoint)this;
                return endPoint.EndPointId;
            case RepositoryTypes.Contract:
                var contract = (Contract)this;
                return contract.ContractId;
            case RepositoryTypes.BPM:
                var bpm = (BPM)this;
                return bpm.BPMId;
            case RepositoryTypes.Domain:
                var domain = (Domain)this;
                return domain.DomainId;
            // For a Mapify instance, GetItemType returns RepositoryTypes.Map and this case returns
            // its MapId.
            case RepositoryTypes.Map:
                var map = (Mapify)this;
                return map.MapId;
        }

        // Reached only if GetItemType returned a value with no case above; the current GetItemType
        // returns none of that kind.
        throw new NotImplementedException($"Could not find any implementation for repository type ({GetType()})");
    }

    /// <summary>
    /// Converts from RepositoryType to CustomMetaDataRepositoryTypes.
    /// </summary>
    public CustomMetaDataRepositoryTypes GetCustomMetaDataRepositoryType()
    {
        // Follows GetItemType branch for branch but yields the plural
        // CustomMetaDataRepositoryTypes names; for example, Mapify gives Maps and BPM gives BPMs.
        var type = GetType();

        if (type == typeof(Integration))
            return CustomMetaDataRepositoryTypes.Integrations;
        if (type == typeof(Service))
            return CustomMetaDataRepositoryTypes.Services;
        if (type == typeof(System))
            return CustomMetaDataRepositoryTypes.Systems;
        if (type == typeof(MessageType))
            return CustomMetaDataRepositoryTypes.MessageTypes;
        if (type == typeof(EndPoint))
            return CustomMetaDataRepositoryTypes.EndPoints;
        if (type == typeof(Contract))
            return CustomMetaDataRepositoryTypes.Contracts;
        if (type == typeof(BPM))
            return CustomMetaDataRepositoryTypes.BPMs;
        if (type == typeof(Domain))
            return CustomMetaDataRepositoryTypes.Domains;
        if (type == typeof(Mapify))
            return CustomMetaDataRepositoryTypes.Maps;

        throw new NotImplementedException($"Could not find any implementation for repository type ({type})!!");
    }
}
