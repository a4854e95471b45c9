using System.Collections.Generic;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Manager for the CustomMetadata object.
    /// </summary>
    /// <seealso cref="BaseManager" />
    public class CustomMetaDataManager : BaseManager
    {
        #region Variables
        /// <summary>
        /// Data-access object for custom metadata. Every list read from it is decompressed before
        /// it leaves this manager.
        /// </summary>
        private readonly DAL.Config.CustomMetaDatas _customMetadataContext;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomMetaDataManager"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="domainUser">The optional domain user name.</param>
        public CustomMetaDataManager(string connectionString, string domainUser) : base(connectionString, domainUser)
        {
            this._customMetadataContext = new DAL.Config.CustomMetaDatas(connectionString, domainUser);
        }

        /// <summary>
        /// Gets all CustomMetaData based on parameters.
        /// </summary>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter (Name/Description).</param>
        /// <param name="customMetaDataTypeId">The custom metadata type filter (1=Label(Field), 3=CustomData, 5=CustomTab)</param>
        /// <param name="repositoryTypes">The optional repository type.</param>
        /// <param name="onlySearchable">if set to <c>true</c> [only searchable].</param>
        /// <param name="orderBy">The order by.</param>
        /// <returns>A result.</returns>
        public IList<CustomMetaData> GetAll(int numberOfItems, int page, string filter = "", CustomMetaDataType? customMetaDataTypeId = null, CustomMetaDataRepositoryTypes? repositoryTypes = null, bool onlySearchable = false, string orderBy = "")
        {
            // Attachment values are stored GZip-compressed, so each returned item is decompressed
            // before callers see file bytes. The true flag widens the query in the same way as
            // CountAll.
            return CustomMetaDataManager.DecompressCustomMetaDatas(this._customMetadataContext.SelectAll(true, numberOfItems, page, filter, customMetaDataTypeId, repositoryTypes, onlySearchable, orderBy));
        }

        /// <summary>
        /// Gets all active CustomMetaData based on parameters.
        /// </summary>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter (Name/Description).</param>
        /// <param name="customMetadataTypeId">The custom metadata type filter (1=Label(Field), 3=CustomData, 5=CustomTab)</param>
        /// <param name="repositoryTypes">The optional repository type.</param>
        /// <param name="onlySearchable">if set to <c>true</c> [only searchable].</param>
        /// <param name="orderBy">The order by.</param>
        /// <returns>A result.</returns>
        public IList<CustomMetaData> GetAllActive(int numberOfItems, int page, string filter = "", CustomMetaDataType? customMetadataTypeId = null, CustomMetaDataRepositoryTypes? repositoryTypes = null, bool onlySearchable = false, string orderBy = "")
        {
            // Same as GetAll with the flag set to false, and the results are decompressed in the
            // same way.
            return CustomMetaDataManager.DecompressCustomMetaDatas(this._customMetadataContext.SelectAll(false, numberOfItems, page, filter, customMetadataTypeId, repositoryTypes, onlySearchable, orderBy));
        }

        /// <summary>
        /// Count customMetadatas.
        /// </summary>
        /// <param name="filter">The filter (Name/Description).</param>
        /// <param name="customMetadataTypeId">The custom metadata type filter (1=Label(Field), 3=CustomData, 5=CustomTab)</param>
        /// <param name="repositoryTypes">The optional repository type.</param>
        /// <param name="onlySearchable">if set to <c>true</c> [only searchable].</param>
        /// <returns>The count as an Integer.</returns>
        public int CountAll(string filter = "", CustomMetaDataType? customMetadataTypeId = null, CustomMetaDataRepositoryTypes? repositoryTypes = null, bool onlySearchable = false)
        {
            // The flag and filters mirror GetAll so that this count can be used to page its
            // results.
            return this._customMetadataContext.CountAll(true, filter, customMetadataTypeId, repositoryTypes, onlySearchable);
        }

        /// <summary>
        /// Count active customMetadatas.
        /// </summary>
        /// <param name="filter">The filter (Name/Description).</param>
        /// <param name="customMetadataTypeId">The custom metadata type filter (1=Label(Field), 3=CustomData, 5=CustomTab)</param>
        /// <param name="repositoryTypes">The optional repository type.</param>
        /// <param name="onlySearchable">if set to <c>true</c> [only searchable].</param>
        /// <returns>The count as an Integer.</returns>
        public int CountAllActive(string filter = "", CustomMetaDataType? customMetadataTypeId = null, CustomMetaDataRepositoryTypes? repositoryTypes = null, bool onlySearchable = false)
        {
            // The flag and filters mirror GetAllActive so that this count can be used to page its
            // results.
            return this._customMetadataContext.CountAll(false, filter, customMetadataTypeId, repositoryTypes, onlySearchable);
        }

        /// <summary>
        /// Gets a customMetadata based on the id.
        /// </summary>
        /// <param name="id">The customMetadata identifier.</param>
        /// <returns>The customMetadata.</returns>
        [System.Obsolete("Use GetById")]
        public CustomMetaData GetByKey(int id)
        {
            return this.GetById(id);
        }

        /// <summary>
        /// Gets a customMetadata based on the id.
        /// </summary>
        /// <param name="customMetadataId">The customMetadata identifier.</param>
        /// <param name="basicModel">if set to <c>true</c> [basicModel].</param>
        /// <param name="includeDeletedCustomValues">if set to <c>true</c> [include deleted custom values].</param>
        /// <returns>The customMetadata.</returns>
        public CustomMetaData GetById(int customMetadataId, bool basicModel = false, bool includeDeletedCustomValues = false)
        {
            // This result is returned as stored, without the decompression step that the list
            // methods apply.
            return this._customMetadataContext.SelectById(customMetadataId, basicModel, includeDeletedCustomValues);
        }

        /// <summary>
        /// Gets a customMetadata based on name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The CustomMetaData.</returns>
        public CustomMetaData GetByName(string name)
        {
            return this._customMetadataContext.SelectByName(name);
        }


        /// <summary>
        /// Saves the customMetadata.
        /// </summary>
        /// <param name="customMetadata">The CustomMetaData.</param>
        /// <param name="correlationId">The correlationId.</param>
        /// <returns>The CustomMetaData.</returns>
        public CustomMetaData Save(CustomMetaData customMetadata, System.Guid correlationId)
        {
            // Attachment values are compressed before they are written and decompressed on the
            // returned object, so the caller always gets plain file bytes back. An identifier
            // selects update, no identifier selects insert.
            if (customMetadata.CustomMetaDataId.HasValue)
            {
                return this._customMetadataContext.Update(customMetadata.CompressCustomValuesFile(), GetGuid(correlationId))
                    .DecompressCustomValuesFile();
            }
            else
            {
                return this._customMetadataContext.Insert(customMetadata.CompressCustomValuesFile(), GetGuid(correlationId))
                    .DecompressCustomValuesFile();
            }
        }

        /// <summary>
        /// Lists the metadata defined for the given repository types, with attachment values
        /// decompressed.
        /// </summary>
        public List<CustomMetaData> GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes repositoryTypes)
        {
            return CustomMetaDataManager.DecompressCustomMetaDatas(
                this._customMetadataContext.SelectCustomMetaDatasForRepositoryTypes(repositoryTypes));
        }

        /// <summary>
        /// The methods below each read the metadata linked to one kind of repository item by its
        /// id, and decompress attachment values the same way.
        /// </summary>
        public List<CustomMetaData> GetCustomMetaDatasByContractId(int id)
        {
            return CustomMetaDataManager.DecompressCustomMetaDatas(this._customMetadataContext.SelectByContractId(id));
        }
        public List<CustomMetaData> GetCustomMetaDatasByEndPointId(int id)
        {
            return CustomMetaDataManager.DecompressCustomMetaDatas(this._customMetadataContext.SelectByEndPointId(id));
        }
        public List<CustomMetaData> GetCustomMetaDatasByMessageTypeId(int id)
        {
            return CustomMetaDataManager.DecompressCustomMetaDatas(this._customMetadataContext.SelectByMessageTypeId(id));
        }
        public List<CustomMetaData> GetCustomMetaDatasBySystemId(int id)
        {
            return CustomMetaDataManager.DecompressCustomMetaDatas(this._customMetadataContext.SelectBySystemId(id));
        }
        public List<CustomMetaData> GetCustomMetaDatasByServiceId(int id)
        {
            return CustomMetaDataManager.DecompressCustomMetaDatas(this._customMetadataContext.SelectByServiceId(id));
        }
        public List<CustomMetaData> GetCustomMetaDatasByIntegrationId(int id)
        {
            return CustomMetaDataManager.DecompressCustomMetaDatas(this._customMetadataContext.SelectByIntegrationId(id));
        }
        public List<CustomMetaData> GetCustomMetaDatasByResourceId(int id)
        {
            return CustomMetaDataManager.DecompressCustomMetaDatas(this._customMetadataContext.SelectByResourceId(id));
        }
        public List<CustomMetaData> GetCustomMetaDatasByBPMId(int id)
        {
            return CustomMetaDataManager.DecompressCustomMetaDatas(this._customMetadataContext.SelectByBPMId(id));
        }
        public List<CustomMetaData> GetCustomMetaDatasByDomainId(int id)
        {
            return CustomMetaDataManager.DecompressCustomMetaDatas(this._customMetadataContext.SelectByDomainId(id));
        }
        public List<CustomMetaData> GetCustomMetaDatasByC4DiagramId(int id)
        {
            return CustomMetaDataManager.DecompressCustomMetaDatas(this._customMetadataContext.SelectByC4DiagramId(id));
        }

        /// <summary>
        /// Gets the UItem CustomMetaDatas for a specific RepositoryItem (for example Contract).
        /// </summary>
        /// <param name="repositoryType">Type of the repository.</param>
        /// <param name="itemId">The item identifier.</param>
        /// <returns>A result.</returns>
        public List<CustomMetaData> GetCustomMetaDatasForRepositoryItem(CustomMetaDataRepositoryTypes repositoryType, int itemId)
        {
            // Reads the values of one repository item, selected by its type and id, with
            // attachment files decompressed.
            return CustomMetaDataManager.DecompressCustomMetaDatas(this._customMetadataContext.SelectByRepositoryItem(repositoryType, itemId));
        }

        /// <summary>
        /// Saves the full metadata list for one repository item. A null list is passed to the data
        /// layer unchanged.
        /// </summary>
        public List<CustomMetaData> SaveCustomMetaDatasForRepositoryItem(CustomMetaDataRepositoryTypes repositoryType, int itemId, List<CustomMetaData> customMetaDatas, System.Guid correlationId)
        {
            // Compression happens in place on the caller's objects before saving. The saved list
            // is then decompressed on the way back.
            customMetaDatas?.ForEach(cmd => { cmd.CompressCustomValuesFile(); });
            return CustomMetaDataManager.DecompressCustomMetaDatas(this._customMetadataContext.SaveCustomMetaDatasForRepositoryItem(repositoryType, itemId, customMetaDatas, GetGuid(correlationId)));
        }

        /// <summary>
        /// Upserts a custom field value in C4 diagram.
        /// </summary>
        /// <param name="customValueId">The custom value identifier.</param>
        /// <param name="c4DiagramId">The C4 diagram identifier.</param>
        /// <param name="isActive">if set to <c>true</c> [is active].</param>
        /// <param name="correlationId">The correlation identifier.</param>
        public void UpsertCustomValueInC4Diagram(int customValueId, int c4DiagramId, bool isActive, System.Guid correlationId)
        {
            // Adds or updates the link between a custom value and a C4 diagram. The isActive flag
            // sets the state of that link.
            this._customMetadataContext.UpsertCustomFieldInC4Diagram(customValueId, c4DiagramId, isActive, correlationId);
        }

        /// <summary>
        /// Deletes a custom field value from C4 diagram.
        /// </summary>
        /// <param name="customValueId">The custom value identifier.</param>
        /// <param name="c4DiagramId">The C4 diagram identifier.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        public void DeleteCustomValueFromC4Diagram(int customValueId, int c4DiagramId, System.Guid correlationId)
        {
            this._customMetadataContext.DeleteCustomFieldFromC4Diagram(customValueId, c4DiagramId, correlationId);
        }

        #region Config Model

        /// <summary>
        /// Counts repository items that use the given metadata filters. Null roleIds are passed
        /// through unchanged to the data layer.
        /// </summary>
        public int CountUses(List<CustomMetaDataFilter> customMetadataFilters, CustomMetaDataRepositoryTypes repositoryTypes, bool includeDeleted = false, string filter = "", List<int> roleIds = null)
        {
            return this._customMetadataContext.CountUses(customMetadataFilters, repositoryTypes, includeDeleted, filter, roleIds);
        }

        /// <summary>
        /// numberOfItems and page default to -1 and are passed through to the data layer unchanged.
        /// </summary>
        public List<CustomMetaDataUses> GetUses(List<CustomMetaDataFilter> customMetaDataFilters, CustomMetaDataRepositoryTypes repositoryTypes, int numberOfItems = -1, int page = -1, bool includeDeleted = false, string filter = "", string orderBy = "", List<int> roleIds = null)
        {
            return this._customMetadataContext.GetUses(customMetaDataFilters, repositoryTypes, numberOfItems, page, includeDeleted, filter, orderBy, roleIds);
        }

        /// <summary>
        /// totalNumberOfItems is set by the data layer. It holds the total number of matches for
        /// the filter, not the size of the returned page.
        /// </summary>
        public List<CustomMetaDataItem> SearchItems(out int totalNumberOfItems, CustomMetaDataRepositoryTypes repositoryTypes, int numberOfItems = 25, int page = 1, bool includeDeleted = false, string filter = "", List<int> roleIds = null)
        {
            return this._customMetadataContext.SearchItems(out totalNumberOfItems, repositoryTypes, numberOfItems, page, includeDeleted, filter, roleIds);
        }

        /// <summary>
        /// Each pair in items identifies one item to read. The pairs are passed through to the data
        /// layer as given.
        /// </summary>
        public List<CustomMetaDataItem> SelectItemsByIds(List<KeyValuePair<int, int>> items, List<int> roleIds = null)
        {
            return this._customMetadataContext.SelectItemsByIds(items, roleIds);
        }

        #endregion

        /// <summary>
        /// Deletes the specified customMetadata.
        /// </summary>
        /// <param name="customMetadata">The CustomMetaData.</param>
        /// <param name="correlationId">The correlationId.</param>
        public void Delete(CustomMetaData customMetadata, System.Guid correlationId)
        {
            this._customMetadataContext.Delete(customMetadata, GetGuid(correlationId));
        }

        /// <summary>
        /// Restores the CustomMetaData.
        /// </summary>
        /// <param name="customMetadata">The customMetadata.</param>
        /// <param name="correlationId">The correlationId.</param>
        public void Restore(CustomMetaData customMetadata, System.Guid correlationId)
        {
            this._customMetadataContext.Restore(customMetadata, GetGuid(correlationId));
        }

        /// <summary>
        /// Decompresses attachment values in place and returns the same list, so calls can be
        /// chained. A null or empty list is returned unchanged.
        /// </summary>
        internal static List<CustomMetaData> DecompressCustomMetaDatas(List<CustomMetaData> customMetadatas)
        {
            if (customMetadatas != null && customMetadatas.Count > 0)
            {
                customMetadatas.ForEach(cf => { cf.DecompressCustomValuesFile(); });
            }

            return customMetadatas;
        }

        /// <summary>
        /// A name counts as available only when no metadata with that name is found.
        /// </summary>
        public bool IsNameAvailable(string customMetadataName)
        {
            return this._customMetadataContext.SelectByName(customMetadataName) == null;
        }
    }
}
