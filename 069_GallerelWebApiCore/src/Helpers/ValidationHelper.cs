/*
 * Provides input checks for posted items that report problems as Error entries. ValidateItem
 * creates the list, and the other validators append to a list the caller passes in, so a caller
 * can run them in sequence and return one combined list. ValidPaginationGetAll answers separately
 * whether a requested page can hold any items.
 */
using System.ComponentModel.DataAnnotations;

using Gallerel.Libraries.Common.Validation;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebAPICore.Helpers;

public static class ValidationHelper
{
  /// <summary>
  /// Example: with 25 items and 10 per page, page 3 gives 30, and 30 - 10 = 20 is below 25, so it
  /// is valid. Page 4 gives 40 - 10 = 30, which is not below 25, so it fails. A value of -1 for
  /// either argument skips the bounds check, and so does a negative product.
  /// </summary>
  public static bool ValidPaginationGetAll(int totalNumberOfItems, int numberOfItems, int page)
  {
    var numberOfItemsTimesPage = numberOfItems * page;

    // Are No Items to get.
    if (totalNumberOfItems == 0)
    {
      return false;
    }

    // Are No Items to get.
    if (numberOfItemsTimesPage == 0)
    {
      return false;
    }

    // Page or numberOfItems is out of bounds
    if (numberOfItemsTimesPage > 0 && numberOfItemsTimesPage - numberOfItems >= totalNumberOfItems && numberOfItems != -1 && page != -1)
    {
      return false;
    }

    return true;
  }

  public static List<Error> ValidateItem<T>(T? data) where T : class
  {
    List<Error> inputErrors = [];

    // A missing body yields one error and skips attribute validation.
    if (data is null)
    {
      inputErrors.Add(new Error { Title = "No object was posted", Message = "The posted (PUT/POST) object is missing!" });
      return inputErrors;
    }

    EntityValidationResult validationResult = EntityValidator.Validate(data);
    if (validationResult.HasError)
    {
      foreach (ValidationResult? error in validationResult.Errors)
      {
        // Each member name of a failed rule gets its own entry with the same message. A rule that
        // names no member adds one untitled entry.
        if (!error.MemberNames.Any())
        {
          inputErrors.Add(new Error { Title = string.Empty, Message = error.ErrorMessage });
        }

        foreach (string? memberName in error.MemberNames)
        {
          inputErrors.Add(new Error { Title = memberName, Message = error.ErrorMessage });
        }
      }
    }

    return inputErrors;
  }

  public static void ValidateMessageEncodingType(MessageEncodingType? messageEncodingType, List<Error> inputErrors)
  {
    // An absent encoding is accepted; only a supplied one is checked.
    if (!messageEncodingType.HasValue)
    {
      return;
    }

    if (MessageEncodingManager.IsConfigurable(messageEncodingType.Value))
    {
      return;
    }

    // The message shows both the member name and its numeric value.
    inputErrors.Add(new Error
    {
      Title = nameof(MessageEncodingType),
      Message = $"The encoding '{messageEncodingType.Value}' ({(int)messageEncodingType.Value}) cannot be configured, choose a text encoding.",
    });
  }

  public static void ValidateRequiredCustomMetaDatas(CustomMetaDataManager customMetaDataManager, ICustomMetaDataItem? item, List<Error> inputErrors)
  {
    // A null item adds no errors.
    if (item is null)
    {
      return;
    }

    ValidateRequiredCustomMetaDatas(customMetaDataManager, item.GetCustomMetaDataRepositoryType(), item.CustomMetaDatas, inputErrors);
  }

  /// <summary>
  /// Same check as <see cref="ValidateRequiredCustomMetaDatas(CustomMetaDataManager, ICustomMetaDataItem?, List{Error})"/>
  /// for callers that pass the repository type and the supplied assignments directly.
  /// </summary>
  public static void ValidateRequiredCustomMetaDatas(
    CustomMetaDataManager customMetaDataManager,
    CustomMetaDataRepositoryTypes repositoryType,
    List<CustomMetaData> customMetaDatas,
    List<Error> inputErrors)
  {
    // Adds one error for each required metadata that GetMissingRequiredValues reports, titled with
    // its name.
    foreach (CustomMetaData missingCustomMetaData in customMetaDataManager.GetMissingRequiredValues(
      repositoryType,
      customMetaDatas))
    {
      inputErrors.Add(new Error
      {
        Title = missingCustomMetaData.Name,
        Message = "The Custom Metadata '" + missingCustomMetaData.Name + "' is mandatory and must have a value.",
      });
    }
  }
}
