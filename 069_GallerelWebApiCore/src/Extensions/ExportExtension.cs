/*
 * Normalizes repository items from an export before use. Each typed overload replaces null
 * collections with empty lists, logging one warning per replacement, then runs a shared pass over
 * the item's custom fields and custom metadata and returns the same instance it changed. That pass
 * removes file content from file-type custom fields entirely, while for file-type custom metadata
 * it keeps the content only as Base64 and marks it changed, so afterwards neither part holds raw
 * bytes in File for file values.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.StaticLoggerFactory;

namespace Gallerel.WebAPICore.Extensions;

internal static class ExportExtension {
  /// <summary>
  /// Compared with each custom field's ValueType.CustomFieldTypeId; fields with any other id keep
  /// their values untouched.
  /// </summary>
  private const int FileCustomFieldTypeId = 2;

  /// <summary>
  /// Move File values from CustomValue to CustomMetaDataItem attribute File.
  /// Only applicable to RepositoryItem (not inherited).
  /// </summary>
  /// <param name="newRepositoryItem"></param>
  private static void MoveFileValuesOnCustomValuesOnRepositoryItem(IRepositoryItem newRepositoryItem) {
    // CustomFields/Word Documents
    foreach (var customField in newRepositoryItem.CustomFields) {
      if (customField.ValueType.CustomFieldTypeId == FileCustomFieldTypeId) {
        foreach (var customValue in customField.CustomValues) {
          // The change flag, Base64 and raw bytes are all cleared, so a file field value leaves
          // this loop with no content at all.
          customValue.FileChanged = false; // Always false on export
          customValue.FileBase64 = null;
          customValue.File = null; // Never export File attributes. Only Documents!
        }
      }
    }

    // When exporting repository items in some versions, .Document was stored at the CustomMetaData
    foreach (var customMetaData in newRepositoryItem.CustomMetaDatas) {
      // Metadata is selected by its DataType here, not by a type id as for custom fields.
      if (customMetaData.DataType == CustomMetaDataType.File) {
        foreach (var customValue in customMetaData.CustomValues) {
          // Set on every value, whether or not a conversion below is needed.
          customValue.FileChanged = true; //Always true on export

          // Existing Base64 is kept as is and raw bytes are converted only when it is missing; for
          // example three bytes in File become a four-character Base64 string.
          if (customValue.FileBase64 == null) {
            if (customValue.File == null) {
              // A value with neither form aborts the whole call with a plain Exception, leaving
              // earlier values and the filled collections already changed on the item.
              throw new Exception($"The new Custom Metadata '{customMetaData.Name}' with file '{customValue.Value}' is corrupt");
            }

            customValue.FileBase64 = Convert.ToBase64String(customValue.File);
          }

          // Cleared on both paths, so only the Base64 form remains.
          customValue.File = null;
        }
      }
    }
  }

  /// <summary>
  /// In some exported *.nep files, the custom fields are null.
  /// We need to handle this by creating an empty list.
  /// </summary>
  /// <param name="integration"></param>
  /// <returns></returns>
  internal static Integration CompleteAndWarnForValuesNull(this Integration integration) {
    // A warning is logged only for a collection that was actually null; an item with both present
    // logs nothing.
    if (integration.CustomMetaDatas == null) {
      integration.CustomMetaDatas = [];

      var logger = GallerelLoggerFactory.CreateLogger(typeof(ExportExtension));
      logger.LogWarning("CustomMetaDatas for Integration {integration.Name} was null", integration.Name);
    }

    if (integration.CustomFields == null) {
      integration.CustomFields = [];

      var logger = GallerelLoggerFactory.CreateLogger(typeof(ExportExtension));
      logger.LogWarning("CustomFields for Integration {integration.Name} was null", integration.Name);
    }

    // Must come after the null checks, because the shared pass enumerates CustomFields and
    // CustomMetaDatas directly and would throw on a null collection.
    MoveFileValuesOnCustomValuesOnRepositoryItem(integration);

    return integration;
  }

  internal static Service CompleteAndWarnForValuesNull(this Service service) {
    var logger = GallerelLoggerFactory.CreateLogger(typeof(ExportExtension));

    if (service.CustomMetaDatas == null) {
      service.CustomMetaDatas = [];
      logger.LogWarning("CustomMetaDatas for Service {service.Name} was null", service.Name);
    }

    if (service.CustomFields == null) {
      service.CustomFields = [];
      logger.LogWarning("CustomFields for Service {service.Name} was null", service.Name);
    }

    // Services also get their relation and transport contract collections filled; the shared pass
    // itself never reads these three.
    if (service.ServiceRelationsInbound == null) {
      service.ServiceRelationsInbound = [];
      logger.LogWarning("ServiceRelationsInbound for Service {service.Name} was null", service.Name);
    }

    if (service.ServiceRelationsOutbound == null) {
      service.ServiceRelationsOutbound = [];
      logger.LogWarning("ServiceRelationsOutbound for Service {service.Name} was null", service.Name);
    }

    if (service.TransportContracts == null) {
      service.TransportContracts = [];
      logger.LogWarning("TransportContracts for Service {service.Name} was null", service.Name);
    }

    MoveFileValuesOnCustomValuesOnRepositoryItem(service);

    return service;
  }

  /// <summary>
  /// Contract, MessageType, EndPoint and System fill only the two custom collections before the
  /// shared pass, like Integration.
  /// </summary>
  internal static Contract CompleteAndWarnForValuesNull(this Contract contract) {
    var logger = GallerelLoggerFactory.CreateLogger(typeof(ExportExtension));

    if (contract.CustomMetaDatas == null) {
      contract.CustomMetaDatas = [];

      logger.LogWarning("CustomMetaDatas for Contract {contract.Name} was null", contract.Name);
    }

    if (contract.CustomFields == null) {
      contract.CustomFields = [];
      logger.LogWarning("CustomFields for Contract {contract.Name} was null", contract.Name);
    }

    MoveFileValuesOnCustomValuesOnRepositoryItem(contract);

    return contract;
  }

  internal static MessageType CompleteAndWarnForValuesNull(this MessageType messageType) {
    var logger = GallerelLoggerFactory.CreateLogger(typeof(ExportExtension));

    if (messageType.CustomMetaDatas == null) {
      messageType.CustomMetaDatas = [];

      logger.LogWarning("CustomMetaDatas for Message Type {messageType.Name} was null", messageType.Name);
    }

    if (messageType.CustomFields == null) {
      messageType.CustomFields = [];
      logger.LogWarning("CustomFields for Message Type {messageType.Name} was null", messageType.Name);
    }

    MoveFileValuesOnCustomValuesOnRepositoryItem(messageType);

    return messageType;
  }

  internal static EndPoint CompleteAndWarnForValuesNull(this EndPoint endPoint) {
    var logger = GallerelLoggerFactory.CreateLogger(typeof(ExportExtension));

    if (endPoint.CustomMetaDatas == null) {
      endPoint.CustomMetaDatas = [];

      logger.LogWarning("CustomMetaDatas for End Point {endPoint.Name} was null", endPoint.Name);
    }

    if (endPoint.CustomFields == null) {
      endPoint.CustomFields = [];
      logger.LogWarning("CustomFields for End Point {endPoint.Name} was null", endPoint.Name);
    }

    MoveFileValuesOnCustomValuesOnRepositoryItem(endPoint);

    return endPoint;
  }

  /// <summary>
  /// Fully qualified because a bare System here would resolve to the .NET System namespace.
  /// </summary>
  internal static Gallerel.Libraries.Model.Config.System CompleteAndWarnForValuesNull(this Gallerel.Libraries.Model.Config.System system) {
    var logger = GallerelLoggerFactory.CreateLogger(typeof(ExportExtension));

    if (system.CustomMetaDatas == null) {
      system.CustomMetaDatas = [];

      logger.LogWarning("CustomMetaDatas for System {system.Name} was null", system.Name);
    }

    if (system.CustomFields == null) {
      system.CustomFields = [];
      logger.LogWarning("CustomFields for System {system.Name} was null", system.Name);
    }

    MoveFileValuesOnCustomValuesOnRepositoryItem(system);

    return system;
  }
}
