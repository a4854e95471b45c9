using System;
using System.Collections.Generic;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Class CustomFieldManager.
///     Implements the <see cref="BaseManager" />
/// </summary>
/// <seealso cref="BaseManager" />
public class CustomFieldManager : BaseManager
{
    /// <summary>
    /// This is the single data access object for custom field storage. Values are compressed on
    /// write and decompressed on read here.
    /// </summary>
    private readonly CustomFields customFieldContext;

    /// <summary>
    ///     Initializes a new instance of the <see cref="CustomFieldManager" /> class.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="domainUser">The domain user.</param>
    public CustomFieldManager(string connectionString, string domainUser) : base(connectionString, domainUser)
        => customFieldContext = new CustomFields(connectionString, domainUser);

    /// <summary>
    ///     Gets all.
    /// </summary>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="customFieldTypeId">The custom field type id.</param>
    /// <param name="basicModel">if set to <c>true</c> [basic model].</param>
    /// <param name="orderBy">The order by.</param>
    /// <returns>IList&lt;CustomField&gt;.</returns>
    public IList<CustomField> GetAll(int numberOfItems, int page, string filter = "", int? customFieldTypeId = null, bool basicModel = false, string orderBy = "")
        => DecompressCustomFields(customFieldContext.SelectAll(true, numberOfItems, page, filter, customFieldTypeId, basicModel, orderBy));

    /// <summary>
    ///     Gets all active.
    /// </summary>
    /// <returns>IList&lt;CustomField&gt;.</returns>
    public IList<CustomField> GetAllActive() => DecompressCustomFields(customFieldContext.SelectAll(false));

    /// <summary>
    ///     Gets all active.
    /// </summary>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="customFieldTypeId">The custom field type id.</param>
    /// <param name="basicModel">if set to <c>true</c> [basic model].</param>
    /// <param name="orderBy">The order by.</param>
    /// <returns>IList&lt;CustomField&gt;.</returns>
    public IList<CustomField> GetAllActive(int numberOfItems, int page, string filter = "", int? customFieldTypeId = null, bool basicModel = false, string orderBy = "")
        => DecompressCustomFields(customFieldContext.SelectAll(false, numberOfItems, page, filter, customFieldTypeId, basicModel, orderBy));

    /// <summary>
    ///     Counts all.
    /// </summary>
    /// <param name="filter">The filter.</param>
    /// <param name="customFieldTypeId">The custom field type id.</param>
    /// <returns>System.Int32.</returns>
    public int CountAll(string filter = "", int? customFieldTypeId = null) => customFieldContext.CountAll(true, filter, customFieldTypeId);

    /// <summary>
    ///     Counts all active.
    /// </summary>
    /// <param name="filter">The filter.</param>
    /// <param name="customFieldTypeId">The custom field type id.</param>
    /// <returns>System.Int32.</returns>
    public int CountAllActive(string filter = "", int? customFieldTypeId = null) => customFieldContext.CountAll(false, filter, customFieldTypeId);

    /// <summary>
    ///     Gets the by key.
    /// </summary>
    /// <param name="customFieldId">The custom field id.</param>
    /// <param name="basicModel">if set to <c>true</c> [basic model].</param>
    /// <returns>CustomField.</returns>
    [Obsolete("Use GetById")]
    public CustomField GetByKey(int customFieldId, bool basicModel = false) => GetById(customFieldId, basicModel);

    /// <summary>
    ///     Gets the by key.
    /// </summary>
    /// <param name="customFieldId">The custom field id.</param>
    /// <param name="basicModel">if set to <c>true</c> [basic model].</param>
    /// <returns>CustomField.</returns>
    public CustomField GetById(int customFieldId, bool basicModel = false, bool includeDeleted = false)
    {
        // There is no null check before decompressing. Behaviour for a missing id depends on the
        // extension method.
        return customFieldContext.SelectById(customFieldId, basicModel, includeDeleted)
            .DecompressCustomValuesFile();
    }

    /// <summary>
    ///     Gets the by name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>CustomField.</returns>
    public CustomField GetByName(string name) => customFieldContext.SelectByName(name).DecompressCustomValuesFile();

    /// <summary>
    ///     Saves the specified custom field.
    /// </summary>
    /// <param name="customField">The custom field.</param>
    /// <param name="correlationId">The correlation id.</param>
    /// <returns>CustomField.</returns>
    public CustomField Save(CustomField customField, Guid correlationId)
    {
        // The field is compressed before writing, and the returned row is decompressed again, so
        // the caller gets a readable form.
        if (customField.CustomFieldId.HasValue)
        {
            // Update and insert are not wrapped in the retry policy, unlike the contract save.
            return customFieldContext.Update(customField.CompressCustomValuesFile(), GetGuid(correlationId))
                .DecompressCustomValuesFile();
        }

        return customFieldContext.Insert(customField.CompressCustomValuesFile(), GetGuid(correlationId))
            .DecompressCustomValuesFile();
    }

    /// <summary>
    ///     Gets the custom fields by contract identifier.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>List&lt;CustomField&gt;.</returns>
    public List<CustomField> GetCustomFieldsByContractId(int id) => DecompressCustomFields(customFieldContext.SelectByContractId(id));

    /// <summary>
    ///     Gets the custom fields by end point identifier.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>List&lt;CustomField&gt;.</returns>
    public List<CustomField> GetCustomFieldsByEndPointId(int id) => DecompressCustomFields(customFieldContext.SelectByEndPointId(id));

    /// <summary>
    ///     Gets the custom fields by message type identifier.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>List&lt;CustomField&gt;.</returns>
    public List<CustomField> GetCustomFieldsByMessageTypeId(int id) => DecompressCustomFields(customFieldContext.SelectByMessageTypeId(id));

    /// <summary>
    ///     Gets the custom fields by system identifier.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>List&lt;CustomField&gt;.</returns>
    public List<CustomField> GetCustomFieldsBySystemId(int id) => DecompressCustomFields(customFieldContext.SelectBySystemId(id));

    /// <summary>
    ///     Gets the custom fields by service identifier.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>List&lt;CustomField&gt;.</returns>
    public List<CustomField> GetCustomFieldsByServiceId(int id) => DecompressCustomFields(customFieldContext.SelectByServiceId(id));

    /// <summary>
    ///     Gets the custom fields by integration identifier.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>List&lt;CustomField&gt;.</returns>
    public List<CustomField> GetCustomFieldsByIntegrationId(int id) => DecompressCustomFields(customFieldContext.SelectByIntegrationId(id));

    /// <summary>
    ///     Deletes the specified custom field.
    /// </summary>
    /// <param name="customField">The custom field.</param>
    /// <param name="correlationId">The correlation id.</param>
    public void Delete(CustomField customField, Guid correlationId) => customFieldContext.Delete(customField, GetGuid(correlationId));

    /// <summary>
    ///     Restores the specified monitor agent.
    /// </summary>
    /// <param name="customField">The custom field.</param>
    /// <param name="correlationId">The correlation id.</param>
    public void Restore(CustomField customField, Guid correlationId) => customFieldContext.Restore(customField, GetGuid(correlationId));

    /// <summary>
    ///     Decompresses the custom fields.
    /// </summary>
    /// <param name="customFields">The custom fields.</param>
    /// <returns>List&lt;CustomField&gt;.</returns>
    private List<CustomField> DecompressCustomFields(List<CustomField> customFields)
    {
        // A null or empty list is returned unchanged, so callers must still handle null.
        if (customFields != null && customFields.Count > 0)
        {
            // ForEach decompresses each element in place and throws away the return value, so this
            // relies on the method changing the object itself.
            customFields.ForEach(cf => cf.DecompressCustomValuesFile());
        }

        return customFields;
    }

    /// <summary>
    ///     Determines whether [is name available] [the specified custom field name].
    /// </summary>
    /// <param name="customFieldName">Name of the custom field.</param>
    /// <returns><c>true</c> if [is name available] [the specified custom field name]; otherwise, <c>false</c>.</returns>
    public bool IsNameAvailable(string customFieldName)
    {
        // This is true only when no custom field has the name, and the check is not reserved
        // against a concurrent save.
        if (customFieldContext.SelectByName(customFieldName) is null)
        {
            return true;
        }

        return false;
    }
}
