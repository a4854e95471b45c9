/*
 * Reads and writes custom values, each belonging either to a custom field or to a custom metadata
 * definition, through stored procedures called with Dapper on connections from the DataAccess
 * base. Public methods select, page and count values. The internal methods reconcile an incoming
 * list of values with what is stored by hard-deleting, soft-deleting, inserting or updating rows.
 * For a metadata definition, the dynamic pair of methods skips the three static table types, and
 * the static pair handles those three plus Table and Image. Every write sends the current user and
 * a correlation id, and several reads go through the private Query, which collapses joined rows
 * into one value each.
 */
namespace Gallerel.Libraries.DAL.Config
{
    using Dapper;
    using Gallerel.Libraries.DAL.Base;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Comparers;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;

    public class CustomValues : DataAccess
    {
        public CustomValues(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        public CustomValue Select(int customValueId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@customValueId", customValueId);

            // Returns null when the procedure yields no row; when Query builds several values,
            // only the first is kept.
            return Query(p, "cnfg_CustomValues_SelectByKey").FirstOrDefault();
        }

        public int CountByCustomFieldId(int customFieldId)
        {
            // Shorthand count that includes deleted values and passes an empty filter.
            return CountByCustomFieldId(customFieldId, true, "");
        }

        public int CountByCustomFieldId(int customFieldId, bool includeDeleted, string filter)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@customFieldId", customFieldId);
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@filter", filter);

            return Count(p, "cnfg_CustomValues_CountByCustomFieldId");
        }

        public List<CustomValue> SelectByCustomFieldId(int customFieldId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@customFieldId", customFieldId);

            // Sends only @customFieldId, while the overload below sends paging, deletion, filter
            // and model flags to the same procedure.
            return Query(p, "cnfg_CustomValues_SelectByCustomFieldId");
        }

        public List<CustomValue> SelectByCustomFieldId(int customFieldId, int numberOfItems, int page, bool includeDeleted, string filter, bool basicModel)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@customFieldId", customFieldId);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@filter", filter);
            p.Add("@basicModel", basicModel);

            return Query(p, "cnfg_CustomValues_SelectByCustomFieldId");
        }

        public int CountByCustomMetaDataId(int customMetadataId)
        {
            // Counts with deleted values included, an empty filter and matchNameOnly false.
            return CountByCustomMetaDataId(customMetadataId, true, "", false);
        }

        public int CountByCustomMetaDataId(int customMetadataId, bool includeDeleted, string filter, bool matchNameOnly = false)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@customMetaDataId", customMetadataId);
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@filter", filter);
            p.Add("@matchNameOnly", matchNameOnly);

            return this.Count(p, "cnfg_CustomValues_CountByCustomMetaDataId");
        }

        public List<CustomValue> SelectByCustomMetaDataId(int customMetadataId)
        {
            // Passes includeDeleted false, whereas the count shorthand above passes true.
            return this.SelectByCustomMetaDataId(customMetadataId, -1, -1, false, "", false);
        }

        public List<CustomValue> SelectByCustomMetaDataId(int customMetadataId, int numberOfItems, int page, bool includeDeleted, string filter, bool basicModel, bool matchNameOnly = false)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@customMetaDataId", customMetadataId);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@filter", filter);
            p.Add("@basicModel", basicModel);
            p.Add("@matchNameOnly", matchNameOnly);

            using (DbConnection conn = this.CreateConnection())
            {
                // Maps each row straight to CustomValue without the split on CustomFieldTypeId
                // that Query performs, so ValueType is not filled from a joined type here.
                return conn.Query<CustomValue>("cnfg_CustomValues_SelectByCustomMetaDataId", p, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// How many items of each repository type use each value of the definition.
        /// </summary>
        public List<CustomValueUse> SelectUseCounts(int customMetadataId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@customMetaDataId", customMetadataId);

            using (DbConnection conn = this.CreateConnection())
            {
                return conn.Query<CustomValueUse>("cnfg_CustomValues_SelectUseCounts", p, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public List<CustomValue> SelectDefaultTableValueByCustomMetaDataId(int customMetadataId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@customMetaDataId", customMetadataId);

            using (DbConnection conn = this.CreateConnection())
            {
                return conn.Query<CustomValue>("cnfg_CustomValues_SelectDefaultTableValueByCustomMetaDataId", p, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Removes blank values from the incoming list of a non-static definition. A blank value
        /// with a stored id above zero is hard-deleted, a blank value without one is just
        /// discarded, and values with text are kept in their original order. Example: [id 5 blank,
        /// new blank, id 6 'A'] hard-deletes 5 and leaves [6]. The same instance is returned with
        /// CustomValues replaced.
        /// </summary>
        internal CustomMetaData WithoutTransaction_DeleteCustomValuesForCustomMetadataDynamic(CustomMetaData customMetadata, Guid correlationId)
        {
            if (customMetadata.CustomValues == null)
            {
                // A null list means there is nothing to reconcile, so no database call is made.
                return customMetadata;
            }

            #region Static data types are handled by the static methods
            if (customMetadata.DataType == CustomMetaDataType.CustomStaticSplitTable ||
                customMetadata.DataType == CustomMetaDataType.CustomStaticTable ||
                customMetadata.DataType == CustomMetaDataType.CustomStaticBigTable)
            {
                return customMetadata;
            }
            #endregion

            List<CustomValue> valuesToPersist = new List<CustomValue>();


            #region Delete all values NOT in scope! CustomValue.Value is mandatory and must contain 'something' - If NullOrWhitespace we remove it!

            foreach (var v in customMetadata.CustomValues)
            {
                // Empty String and Deleted, remove it!
                if (string.IsNullOrWhiteSpace(v.Value))
                {
                    #region Hard Delete CustomValue
                    if (v.CustomValueId.HasValue && v.CustomValueId.Value > 0)
                    {
                        this.DeleteHardCustomValue(v, correlationId);
                    }
                    #endregion
                }
                else // Meaning it does have text, set to be persisted.
                {
                    valuesToPersist.Add(v);
                }
            }
            #endregion

            #region assigned the DataProvider.Values we want to persist.
            // After this assignment, a later pass over CustomValues, such as the dynamic
            // insert/update, sees only the non-blank values.
            customMetadata.CustomValues = valuesToPersist;
            #endregion

            return customMetadata;
        }

        /// <summary>
        /// Inserts or updates every value of the field in list order and writes the returned id
        /// back onto each value, so new values carry their database id afterwards. CustomFieldId
        /// must have a value, or .Value throws.
        /// </summary>
        internal CustomField WithoutTransaction_InsertOrUpdateCustomValuesForCustomField(CustomField customField, Guid correlationId)
        {
            if (customField.CustomValues == null)
            {
                return customField;
            }

            foreach (var cv in customField.CustomValues)
            {
                cv.CustomValueId = this.InsertOrUpdateCustomValue("@customFieldId", customField.CustomFieldId.Value, cv, correlationId);
            }

            return customField;
        }

        /// <summary>
        /// Stored values for the field that CustomValue_Id_Comparer finds absent from the incoming
        /// list are hard-deleted. Incoming values flagged IsDeleted that were not in that set are
        /// then soft-deleted. Example: stored {1,2,3} and incoming {2 flagged deleted, 3}
        /// hard-deletes 1, soft-deletes 2 and leaves 3. CustomValues must not be null here, because
        /// Except throws ArgumentNullException on a null sequence.
        /// </summary>
        internal void WithoutTransaction_DeleteCustomValuesForCustomField(CustomField customField, Guid correlationId)
        {
            // includeDeleted is true, so stored values that are already soft-deleted and missing
            // from the incoming list are also hard-deleted.
            List<CustomValue> customValues_To_Be_Deleted = this
                        .SelectByCustomFieldId(customField.CustomFieldId.Value, -1, -1, true, string.Empty, false)
                        .Except<CustomValue>(customField.CustomValues, new CustomValue_Id_Comparer())
                        .ToList();

            // Hard Delete if the Custom Value was added and then not saved!
            foreach (var importCustomValue in customValues_To_Be_Deleted)
            {
                this.DeleteHardCustomValue(importCustomValue, correlationId);
            }

            // Delete, as the instructions says, because they were already saved but then removed from the Import.
            List<CustomValue> currentCustomValuesToBeDeleted = customField.CustomValues
                .Except<CustomValue>(customValues_To_Be_Deleted, new CustomValue_Id_Comparer())
                .Where(cv => cv.IsDeleted)
                .ToList();

            if (currentCustomValuesToBeDeleted.Count > 0)
            {
                foreach (var currentCustomValue in currentCustomValuesToBeDeleted)
                {
                    this.DeleteCustomValue(currentCustomValue, correlationId);
                }
            }
        }

        internal CustomMetaData WithoutTransaction_InsertOrUpdateCustomValuesForCustomMetadataDynamic(CustomMetaData customMetadata, Guid correlationId)
        {
            if (customMetadata.CustomValues == null)
            {
                return customMetadata;
            }

            #region Static data types are handled by the static methods
            if (customMetadata.DataType == CustomMetaDataType.CustomStaticSplitTable ||
                customMetadata.DataType == CustomMetaDataType.CustomStaticTable ||
                customMetadata.DataType == CustomMetaDataType.CustomStaticBigTable)
            {
                return customMetadata;
            }
            #endregion

            #region Insert/Update Custom Value
            foreach (var v in customMetadata.CustomValues)
            {
                v.CustomValueId = this.InsertOrUpdateCustomValue("@customMetaDataId", customMetadata.CustomMetaDataId.Value, v, correlationId);
            }
            #endregion

            return customMetadata;
        }

        /// <summary>
        /// Picks the stored values to hard-delete by data type. For the three static table types,
        /// this is every stored value, deleted ones included, that has no match in the incoming
        /// list. For Table and Image, only stored values whose Description equals 'Default table
        /// layout' or 'Image field options', ignoring case, are candidates. Afterwards, incoming
        /// values flagged IsDeleted that were not hard-deleted are soft-deleted.
        /// </summary>
        internal CustomMetaData WithoutTransaction_DeleteCustomValuesForCustomMetadataStatic(CustomMetaData customMetadata, Guid correlationId)
        {
            if (customMetadata.CustomValues == null)
            {
                return customMetadata;
            }

            // Stays empty for data types outside the branches below, so for them only the
            // soft-delete step further down can act.
            List<CustomValue> customValues_To_Be_Deleted = new List<CustomValue>();

            // The data type dictates which action should be taken.
            if (customMetadata.DataType == CustomMetaDataType.CustomStaticSplitTable ||
                customMetadata.DataType == CustomMetaDataType.CustomStaticTable ||
                customMetadata.DataType == CustomMetaDataType.CustomStaticBigTable)
            {
                // If the Key is same as say in CustomField, Delete all those NOT in scope!
                customValues_To_Be_Deleted = this
                    .SelectByCustomMetaDataId(customMetadata.CustomMetaDataId.Value, -1, -1, true, string.Empty, true, false)
                    .Except<CustomValue>(customMetadata.CustomValues, new CustomValue_Id_Comparer())
                    .ToList();
            }
            else if (customMetadata.DataType == CustomMetaDataType.Table)
            {
                // Only the default table layout values.
                customValues_To_Be_Deleted = this
                    .SelectByCustomMetaDataId(customMetadata.CustomMetaDataId.Value, -1, -1, true, string.Empty, true, false)
                    .Where(cv => string.Compare(cv.Description, "Default table layout", true) == 0)
                    .ToList()
                    .Except<CustomValue>(customMetadata.CustomValues, new CustomValue_Id_Comparer())
                    .ToList();
            }
            else if (customMetadata.DataType == CustomMetaDataType.Image)
            {
                // Only the image field option values.
                customValues_To_Be_Deleted = this
                    .SelectByCustomMetaDataId(customMetadata.CustomMetaDataId.Value, -1, -1, true, string.Empty, true, false)
                    .Where(cv => string.Compare(cv.Description, "Image field options", true) == 0)
                    .ToList()
                    .Except<CustomValue>(customMetadata.CustomValues, new CustomValue_Id_Comparer())
                    .ToList();
            }

            // Hard Delete if the Custom Value was added and then not saved!
            foreach (var importCustomValue in customValues_To_Be_Deleted)
            {
                // Each value removed here must have a stored id, since DeleteHardCustomValue reads
                // CustomValueId.Value.
                this.DeleteHardCustomValue(importCustomValue, correlationId);
            }

            // An empty incoming list skips soft deletes, but stored values may already have been
            // hard-deleted above; a static table with no incoming values loses every stored value.
            if (customMetadata.CustomValues.Count > 0)
            {
                // Determine which Items to Delete.
                List<CustomValue> currentCustomValuesToBeDeleted = customMetadata.CustomValues
                                    .Except<CustomValue>(customValues_To_Be_Deleted, new CustomValue_Id_Comparer())
                                    .Where(cv => cv.IsDeleted)
                                    .ToList();

                if (currentCustomValuesToBeDeleted.Count > 0)
                {
                    foreach (var currentCustomValue in currentCustomValuesToBeDeleted)
                    {
                        this.DeleteCustomValue(currentCustomValue, correlationId);
                    }
                }
            }

            return customMetadata;
        }

        /// <summary>
        /// Writes values according to the data type and does nothing for any other type. Table must
        /// hold exactly one value and Image at most one, and the checks throw before any value of
        /// that definition is written. Each written value gets its returned id back.
        /// </summary>
        internal void WithoutTransaction_InsertOrUpdateCustomValuesForCustomMetadataStatic(CustomMetaData customMetadata, Guid correlationId)
        {
            if (customMetadata.CustomValues == null)
            {
                return;
            }

            // The data type dictates which action should be taken.
            if (customMetadata.DataType == CustomMetaDataType.CustomStaticSplitTable ||
                customMetadata.DataType == CustomMetaDataType.CustomStaticTable ||
                customMetadata.DataType == CustomMetaDataType.CustomStaticBigTable)
            {
                #region Insert/Update Custom Value
                foreach (var v in customMetadata.CustomValues)
                {
                    v.CustomValueId = this.InsertOrUpdateCustomValue("@customMetaDataId", customMetadata.CustomMetaDataId.Value, v, correlationId);
                }
                #endregion
            }
            else if (customMetadata.DataType == CustomMetaDataType.Table)
            {
                if (customMetadata.CustomValues.Count != 1)
                {
                    throw new Exception($"Custom Meta Data Table '{customMetadata.Name}' MUST contain exactly 1 default value, found '{customMetadata.CustomValues.Count}'. You must either choose NOT to Import this Table or fix it in the originating instance.");
                }

                // Insert/Update Custom Value
                foreach (var v in customMetadata.CustomValues)
                {
                    v.CustomValueId = this.InsertOrUpdateCustomValue("@customMetaDataId", customMetadata.CustomMetaDataId.Value, v, correlationId);
                }
            }
            else if (customMetadata.DataType == CustomMetaDataType.Image)
            {
                // Zero values are accepted for Image, and then the loop below writes nothing.
                if (customMetadata.CustomValues.Count > 1)
                {
                    throw new Exception($"Custom Meta Data Image '{customMetadata.Name}' MUST contain at most 1 configuration value, found '{customMetadata.CustomValues.Count}'.");
                }

                // Insert/Update Custom Value
                foreach (var v in customMetadata.CustomValues)
                {
                    v.CustomValueId = this.InsertOrUpdateCustomValue("@customMetaDataId", customMetadata.CustomMetaDataId.Value, v, correlationId);
                }
            }
        }

        private int InsertOrUpdateCustomValue(string idName, int idValue, CustomValue customValue, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@value", customValue.Value);
            p.Add("@description", customValue.Description);
            p.Add("@webSite", customValue.WebSite);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            // Does the custom value already exist?
            if (customValue.CustomValueId.HasValue && customValue.CustomValueId.Value > 0)
            {
                // File Handling - Only expensive if Changed of course...
                if (customValue.FileChanged && customValue.File != null)
                {
                    // On update, the file is sent only when FileChanged is set and a file exists,
                    // while both insert paths send any non-null file regardless of FileChanged.
                    p.Add("@fileChanged", customValue.FileChanged);
                    p.Add("@file", customValue.File, DbType.Binary);
                }

                p.Add("@customValueId", customValue.CustomValueId.Value);
                p.Add("@isActive", customValue.IsActive);
                p.Add("@isDeleted", customValue.IsDeleted);

                // Only Single() not finding exactly one row falls through to an insert; database
                // errors propagate. The insert gets a fresh parameter set because the update
                // parameters include @customValueId, @isActive and @isDeleted, which the insert is
                // not given.
                try
                {
                    // customValue is reassigned only on success, so the catch block still reads
                    // the caller's values.
                    customValue = Query(p, "cnfg_CustomValues_Update").Single();
                }
                catch (InvalidOperationException)
                {
                    // If NOT Found, then INSERT instead. 
                    p = new DynamicParameters();

                    p.Add("@value", customValue.Value);
                    p.Add("@description", customValue.Description);
                    p.Add("@webSite", customValue.WebSite);

                    // File Handling - Only expensive if Changed of course...
                    if (customValue.File != null)
                    {
                        p.Add("@file", customValue.File, DbType.Binary);
                    }

                    p.Add("@domainUser", this.currentUser);
                    p.Add("@correlationId", correlationId);

                    p.Add(idName, idValue);

                    // The returned row's id replaces the id the value carried, and the caller
                    // writes it back onto its own object.
                    customValue = Query(p, "cnfg_CustomValues_Insert").Single();
                }
            }
            else
            {
                // File Handling - Only expensive if Changed of course...
                if (customValue.File != null)
                {
                    p.Add("@file", customValue.File, DbType.Binary);
                }

                // To make a difference between Custom field and Custom Meta Data (categories)
                p.Add(idName, idValue);

                customValue = Query(p, "cnfg_CustomValues_Insert").Single();
            }

            // Throws InvalidOperationException if the returned row has no id, because of Nullable
            // .Value.
            return customValue.CustomValueId.Value;
        }

        /// <summary>
        /// Hard delete by stored id; CustomValueId must have a value, or .Value throws before any
        /// database call.
        /// </summary>
        private void DeleteHardCustomValue(CustomValue customValue, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@customValueId", customValue.CustomValueId.Value);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);
            Execute(p, "cnfg_CustomValues_DeleteHard");
        }

        /// <summary>
        /// Sends the same three parameters as DeleteHardCustomValue, but to
        /// cnfg_CustomValues_Delete.
        /// </summary>
        private void DeleteCustomValue(CustomValue customValue, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@customValueId", customValue.CustomValueId.Value);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);
            Execute(p, "cnfg_CustomValues_Delete");
        }

        /// <summary>
        /// Exposes the private hard delete to internal callers.
        /// </summary>
        internal void DeleteHard(CustomValue customValue, Guid correlationId)
        {
            this.DeleteHardCustomValue(customValue, correlationId);
        }

        /// <summary>
        /// Builds values from rows that join a CustomValue with a CustomFieldType, split at the
        /// CustomFieldTypeId column. Consecutive rows with the same CustomValueId are folded into
        /// the first object, which takes the first non-null type as its ValueType. Example: rows
        /// (1,A), (1,B), (2,null) give two values, 1 with ValueType A and 2 with none. Rows for one
        /// id that are not adjacent produce duplicate entries.
        /// </summary>
        private List<CustomValue> Query(DynamicParameters p, string procedureName)
        {
            // Holds the last value added and is shared with the mapping lambda to detect when a
            // new id starts.
            CustomValue customValue = null;
            List<CustomValue> customValues = new List<CustomValue>();

            using (DbConnection conn = this.CreateConnection())
            {
                conn.Query<CustomValue, CustomFieldType, CustomValue>(
                    procedureName,
                    (cv, ct) =>
                    {
                        // The ids are nullable, and two null ids compare equal, so a null-id row
                        // that follows another null-id row is folded into it.
                        if (customValue == null || cv.CustomValueId != customValue.CustomValueId)
                        {
                            customValues.Add(cv);
                            customValue = cv;
                        }

                        if (ct != null && customValue.ValueType == null)
                        {
                            customValue.ValueType = ct;
                        }

                        // The sequence Dapper returns is discarded; the result is the list the
                        // lambda fills.
                        return cv;
                    },
                    param: p,
                    splitOn: "CustomFieldTypeId",
                    commandType: CommandType.StoredProcedure);
            }

            return customValues;
        }


    }
}
