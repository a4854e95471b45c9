/*
 * Prepares repository items for export by filling null collections and normalizing file values in
 * custom data. Each CompleteAndWarnForValuesNull overload replaces null collections with empty
 * lists, logs a warning naming the item, then calls the shared private helper and returns the same
 * instance, so calls can be chained. The null-filling must come first, since the helper loops over
 * CustomFields and CustomMetaDatas without checking them for null. Items are changed in place, so
 * the caller's object no longer holds the file bytes afterwards.
 */
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.WebAPICore.Extensions;

internal static class ExportExtension
{
    /// <summary>
    /// For custom fields whose type id is 2, every value loses its file content and change flag, so
    /// those fields are exported without file data. For custom metadata of type File, every value
    /// is flagged as changed and keeps its content only as Base64. For example, File bytes {1, 2,
    /// 3} with no Base64 become FileBase64 "AQID" and File null.
    /// </summary>
    private static void MoveFileValuesOnCustomValuesOnRepositoryItem(IRepositoryItem newRepositoryItem)
    {
        foreach (var extractedCustomField in newRepositoryItem.CustomFields)
        {
            if (extractedCustomField.ValueType.CustomFieldTypeId == 2)
            {
                foreach (var customValue in extractedCustomField.CustomValues)
                {
                    customValue.FileChanged = false;
                    customValue.FileBase64 = null;
                    customValue.File = null;
                }
            }
        }
        // The cast throws InvalidCastException for an item type that does not implement
        // ICustomMetaDataItem.
        foreach (var extractedCustomMetaDataCustomMetaData in ((ICustomMetaDataItem)newRepositoryItem).CustomMetaDatas)
        {
            if (extractedCustomMetaDataCustomMetaData.DataType == CustomMetaDataType.File)
            {
                foreach (var customValue in extractedCustomMetaDataCustomMetaData.CustomValues)
                {
                    customValue.FileChanged = true;
                    // An existing Base64 value takes precedence, and File is then discarded
                    // without being compared to it.
                    if (customValue.FileBase64 is null)
                    {
                        if (customValue.File is null)
                        {
                            // Thrown mid-loop, so values already processed for this item stay
                            // modified when the exception escapes.
                            throw new Exception($"The new Custom Metadata '{extractedCustomMetaDataCustomMetaData.Name}' with file '{customValue.Value}' is corrupt");
                        }
                        // Base64 text is about four thirds the size of the bytes, so large files
                        // grow noticeably in the export.
                        customValue.FileBase64 = Convert.ToBase64String(customValue.File); // Rolling forward, use Base64 only, No File.
                    }

                    customValue.File = null;
                }
            }
        }
    }

    /// <summary>
    /// Unlike the other overloads, this one creates a logger only when a warning is actually
    /// written.
    /// </summary>
    internal static Integration CompleteAndWarnForValuesNull(this Integration integration)
    {

        if (integration.CustomMetaDatas is null)
        {
            integration.CustomMetaDatas = new List<CustomMetaData>();
            var logger = Gallerel.Libraries.StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(ExportExtension));
            logger.LogWarning("CustomMetaDatas for Integration {integration.Name} was null", integration.Name);
        }

        if (integration.CustomFields is null)
        {
            integration.CustomFields = new List<CustomField>();
            var logger = Gallerel.Libraries.StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(ExportExtension));
            logger.LogWarning("CustomFields for Integration {integration.Name} was null", integration.Name);
        }
        MoveFileValuesOnCustomValuesOnRepositoryItem(integration);

        return integration;
    }
    /// <summary>
    /// Besides custom data, services also have null relation and transport contract collections
    /// replaced, each with its own warning.
    /// </summary>
    internal static Service CompleteAndWarnForValuesNull(this Service service)
    {
        var logger = Gallerel.Libraries.StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(ExportExtension));

        if (service.CustomMetaDatas is null)
        {
            service.CustomMetaDatas = new List<CustomMetaData>();
            logger.LogWarning("CustomMetaDatas for Service {service.Name} was null", service.Name);
        }

        if (service.CustomFields is null)
        {
            service.CustomFields = [];
            logger.LogWarning("CustomFields for Service {service.Name} was null", service.Name);
        }

        if (service.ServiceRelationsInbound is null)
        {
            service.ServiceRelationsInbound = [];
            logger.LogWarning("ServiceRelationsInbound for Service {service.Name} was null", service.Name);
        }
        if (service.ServiceRelationsOutbound is null)
        {
            service.ServiceRelationsOutbound = [];
            logger.LogWarning("ServiceRelationsOutbound for Service {service.Name} was null", service.Name);
        }

        if (service.TransportContracts is null)
        {
            service.TransportContracts = [];
            logger.LogWarning("TransportContracts for Service {service.Name} was null", service.Name);
        }

        MoveFileValuesOnCustomValuesOnRepositoryItem(service);

        return service;
    }

    /// <summary>
    /// Same contract as the other overloads: fill null custom collections, warn, normalize file
    /// values, return the same contract.
    /// </summary>
    internal static Contract CompleteAndWarnForValuesNull(this Contract contract)
    {
        var logger = Gallerel.Libraries.StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(ExportExtension));

        if (contract.CustomMetaDatas is null)
        {
            contract.CustomMetaDatas = new List<CustomMetaData>();
            logger.LogWarning("CustomMetaDatas for Contract {contract.Name} was null", contract.Name);
        }

        if (contract.CustomFields is null)
        {
            contract.CustomFields = new List<CustomField>();
            logger.LogWarning("CustomFields for Contract {contract.Name} was null", contract.Name);
        }

        MoveFileValuesOnCustomValuesOnRepositoryItem(contract);
        return contract;
    }

    /// <summary>
    /// Same null-filling and file normalization for message types.
    /// </summary>
    internal static MessageType CompleteAndWarnForValuesNull(this MessageType messageType)
    {
        var logger = Gallerel.Libraries.StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(ExportExtension));

        if (messageType.CustomMetaDatas is null)
        {
            messageType.CustomMetaDatas = new List<CustomMetaData>();
            logger.LogWarning("CustomMetaDatas for Message Type {messageType.Name} was null", messageType.Name);
        }

        if (messageType.CustomFields is null)
        {
            messageType.CustomFields = new List<CustomField>();
            logger.LogWarning("CustomFields for Message Type {messageType.Name} was null", messageType.Name);
        }

        MoveFileValuesOnCustomValuesOnRepositoryItem(messageType);

        return messageType;
    }

    /// <summary>
    /// Same null-filling and file normalization for end points.
    /// </summary>
    internal static EndPoint CompleteAndWarnForValuesNull(this EndPoint endPoint)
    {
        var logger = Gallerel.Libraries.StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(ExportExtension));

        if (endPoint.CustomMetaDatas is null)
        {
            endPoint.CustomMetaDatas = new List<CustomMetaData>();
            logger.LogWarning("CustomMetaDatas for End Point {endPoint.Name} was null", endPoint.Name);
        }

        if (endPoint.CustomFields is null)
        {
            endPoint.CustomFields = new List<CustomField>();
            logger.LogWarning("CustomFields for End Point {endPoint.Name} was null", endPoint.Name);
        }

        MoveFileValuesOnCustomValuesOnRepositoryItem(endPoint);

        return endPoint;
    }

    /// <summary>
    /// The full name is needed because System would otherwise resolve to the System namespace.
    /// </summary>
    internal static Gallerel.Libraries.Model.Config.System CompleteAndWarnForValuesNull(this Gallerel.Libraries.Model.Config.System system)
    {
        var logger = Gallerel.Libraries.StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(ExportExtension));

        if (system.CustomMetaDatas is null)
        {
            system.CustomMetaDatas = new List<CustomMetaData>();
            logger.LogWarning("CustomMetaDatas for System {system.Name} was null", system.Name);
        }

        if (system.CustomFields is null)
        {
            system.CustomFields = new List<CustomField>();
            logger.LogWarning("CustomFields for System {system.Name} was null", system.Name);
        }

        MoveFileValuesOnCustomValuesOnRepositoryItem(system);

        return system;
    }
}
