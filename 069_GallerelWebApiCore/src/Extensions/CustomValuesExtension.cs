/*
 * Two in-place extension methods prepare a repository item's custom values. ClearCustomValueFile
 * drops raw file bytes before the item is returned: it clears them from custom fields of value
 * type id 2 and from File-typed metadata. UpdateCustomValueBeforeDuplicate readies metadata values
 * to be saved as a copy: it clears value ids and re-encodes file bytes as base64. The two methods
 * share no state.
 */
using System;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.WebApiCore.Extensions
{
    public static class CustomValuesExtension
    {
        /// <summary>
        ///     Used to clear CustomValue File before returning result.
        /// </summary>
        public static void ClearCustomValueFile(this IRepositoryItem item)
        {
            // A null collection is skipped without error, so items without custom fields or
            // metadata pass through unchanged.
            if (item.CustomFields is not null)
            {
                foreach (CustomField customField in item.CustomFields)
                {
                    if (customField.CustomValues is not null)
                    {
                        // Only fields whose value type id is 2 lose their file bytes; values of
                        // every other field type keep theirs.
                        if (customField.ValueType.CustomFieldTypeId == 2)
                        {
                            foreach (CustomValue customValue in customField.CustomValues)
                                customValue.File = null;
                        }
                    }
                }
            }

            if (item.CustomMetaDatas is not null)
            {
                foreach (CustomMetaData customMetadata in item.CustomMetaDatas)
                {
                    // Both the value list and the File data type are needed; metadata of other
                    // types keeps its File bytes.
                    if (customMetadata.CustomValues is not null &&
                        customMetadata.DataType == CustomMetaDataType.File)
                    {
                        foreach (CustomValue customValue in customMetadata.CustomValues)
                            customValue.File = null;
                    }
                }
            }
        }

        public static void UpdateCustomValueBeforeDuplicate(this IRepositoryItem item)
        {
            foreach (CustomMetaData customMetaData in item.CustomMetaDatas)
            {
                // Static table values keep their ids, so the copy still points at the same
                // records; all other values get null ids so they are saved as new.
                if (!(customMetaData.DataType == CustomMetaDataType.CustomStaticSplitTable ||
                      customMetaData.DataType == CustomMetaDataType.CustomStaticTable ||
                      customMetaData.DataType == CustomMetaDataType.CustomStaticBigTable))
                {
                    customMetaData.CustomValues.ForEach(x => { x.CustomValueId = null; });
                }

                // This runs after the id reset, so a file value in the copy has a null id and its
                // bytes in FileBase64, with FileChanged set to true.
                if (customMetaData.DataType == CustomMetaDataType.File)
                {
                    foreach (CustomValue customValue in customMetaData.CustomValues)
                    {
                        customValue.FileBase64 = Convert.ToBase64String(customValue.File);
                        customValue.FileChanged = true;
                    }
                }
            }
        }
    }
}
