/*
 * Prepares an item's custom metadata values before the item is duplicated. It clears value ids for
 * most data types and re-encodes file values as Base64 flagged as changed. The item must implement
 * ICustomMetaDataItem, or the cast throws InvalidCastException.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using System;

namespace Gallerel.WebAPICore.Services
{
	public class CustomValueService
	{
		public CustomValueService()
		{
		}

		public void UpdateCustomValueBeforeDuplicate(IRepositoryItem item)
		{
			var config = (ICustomMetaDataItem)item;

			foreach (CustomMetaData cmd in config.CustomMetaDatas)
			{
				// Values of the custom string group, state group and state info types keep their
				// ids.
				if (cmd.DataType != CustomMetaDataType.CustomStringGroup && cmd.DataType != CustomMetaDataType.StateGroup && cmd.DataType != CustomMetaDataType.StateInfo)
				{
					cmd.CustomValues.ForEach(x =>
					{
						x.CustomValueId = null;
					});
				}

				if (cmd.DataType == CustomMetaDataType.File)
				{
					foreach (CustomValue val in cmd.CustomValues)
					{
						// Convert.ToBase64String throws ArgumentNullException when a value's File
						// is null.
						val.FileBase64 = Convert.ToBase64String(val.File);
						val.FileChanged = true;
					}
				}
			}
		}
	}
}
