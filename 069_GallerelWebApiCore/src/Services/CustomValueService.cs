/*
 * Prepares an item's custom metadata values before the item is duplicated: ids are cleared so the
 * copy carries its own values, and file contents are re-encoded.
 */
using System;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.WebAPICore.Services;

public class CustomValueService
{
    public void UpdateCustomValueBeforeDuplicate(IRepositoryItem item)
    {
        foreach (var customMetaData in item.CustomMetaDatas)
        {
            // Static table values keep their ids, as the copy is only linked to them; values of
            // every other type lose them.
            if (customMetaData.DataType != CustomMetaDataType.CustomStaticSplitTable && customMetaData.DataType != CustomMetaDataType.CustomStaticTable && customMetaData.DataType != CustomMetaDataType.CustomStaticBigTable)
            {
                customMetaData.CustomValues.ForEach(x =>
                {
                    x.CustomValueId = null;
                });
            }

            // File values have already had their ids cleared above; here their bytes are also
            // copied into FileBase64 and marked changed, so the content travels with the copy.
            if (customMetaData.DataType == CustomMetaDataType.File)
            {
                foreach (var customDataFile in customMetaData.CustomValues)
                {
                    // Convert.ToBase64String throws if File is null.
                    customDataFile.FileBase64 = Convert.ToBase64String(customDataFile.File);
                    customDataFile.FileChanged = true;
                }
            }
        }
    }
}
