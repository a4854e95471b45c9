/*
 * Wraps the custom field data context so callers always get custom fields with their custom values
 * file already decompressed. Reads go to the context and then pass through DecompressCustomFields
 * or the single-item extension before they return. Writes compress the field first, and once the
 * context call returns they drop the Integrations repository lists. Every method shares the one
 * context that the constructor builds from the same connection string and domain user as the base
 * manager.
 */
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public class CustomFieldManager : Interfaces.BaseManager
{
   #region Properties

   /// <summary>
   /// Created once in the constructor and used by every method; no method replaces it.
   /// </summary>
   readonly CustomFields customFieldContext;

   #endregion

   #region Constructors/Destructor

   /// <summary>
   /// Constructor
   /// </summary>
   /// <param name="connectionString"></param>
   /// <param name="domainUser"></param>
   public CustomFieldManager(string connectionString, string domainUser) : base(connectionString, domainUser) =>
       customFieldContext = new CustomFields(connectionString, domainUser);

   #endregion

   #region Methods

   public IList<CustomField> GetAll(int numberOfItems, int page, string filter = "", int? customFieldTypeId = null, bool basicModel = false, string orderBy = "", List<int> tagIds = null)
   {
      // The leading true is the only argument that differs from the paged GetAllActive, which
      // passes false; CountAll and CountAllActive pair the same way.
      var customFields = customFieldContext.SelectAll(true, numberOfItems, page, filter, customFieldTypeId, basicModel, orderBy, tagIds);
      return DecompressCustomFields(customFields);
   }

   /// <summary>
   /// Passes only the flag, so no paging, filter, type, ordering or tag arguments reach SelectAll
   /// here.
   /// </summary>
   public IList<CustomField> GetAllActive() =>
       DecompressCustomFields(customFieldContext.SelectAll(false));

   public IList<CustomField> GetAllActive(int numberOfItems, int page, string filter = "", int? customFieldTypeId = null, bool basicModel = false, string orderBy = "", List<int> tagIds = null) =>
       DecompressCustomFields(customFieldContext.SelectAll(false, numberOfItems, page, filter, customFieldTypeId, basicModel, orderBy, tagIds));

   public int CountAll(string filter = "", int? customFieldTypeId = null, List<int> tagIds = null) =>
       customFieldContext.CountAll(true, filter, customFieldTypeId, tagIds);

   public int CountAllActive(string filter = "", int? customFieldTypeId = null, List<int> tagIds = null) =>
       customFieldContext.CountAll(false, filter, customFieldTypeId, tagIds);

   /// <summary>
   /// Forwards with includeDeleted left false, so a deleted field is not requested through this
   /// path.
   /// </summary>
   [Obsolete("Use GetById")]
   public CustomField GetByKey(int customFieldId, bool basicModel = false) =>
       GetById(customFieldId, basicModel);

   /// <summary>
   /// includeDeleted is passed through to SelectById, and the found field, if any, is decompressed
   /// before it is returned.
   /// </summary>
   public CustomField GetById(int customFieldId, bool basicModel = false, bool includeDeleted = false) =>
       CustomValuesExtension.DecompressCustomValuesFile(customFieldContext.SelectById(customFieldId, basicModel, includeDeleted));

   public CustomField GetByName(string name) =>
       CustomValuesExtension.DecompressCustomValuesFile(customFieldContext.SelectByName(name));

   public CustomField Save(CustomField customField, Guid correlationId)
   {
      // Called before the write; if Update or Insert then throws, nothing here undoes what this
      // call did.
      EnsureTagsExist(customField, GetGuid(correlationId));

      CustomField returnCustomField;
      // A field with no id is inserted, and one with an id is updated. Both paths send the
      // compressed form, and the returned object is decompressed at the end.
      if (customField.CustomFieldId.HasValue)
      {
         returnCustomField = customFieldContext.Update(customField.CompressCustomValuesFile(), GetGuid(correlationId));
      }
      else
      {
         returnCustomField = customFieldContext.Insert(customField.CompressCustomValuesFile(), GetGuid(correlationId));
      }

      // Runs only after the write returns, so it is skipped when Update or Insert throws; Delete
      // and Restore follow the same order.
      DropRepositoryLists(RepositoryLists.Integrations);

      return returnCustomField.DecompressCustomValuesFile();
   }

   public List<CustomField> GetCustomFieldsByContractId(int id) =>
       DecompressCustomFields(customFieldContext.SelectByContractId(id));

   public List<CustomField> GetCustomFieldsByEndPointId(int id) =>
       DecompressCustomFields(customFieldContext.SelectByEndPointId(id));

   public List<CustomField> GetCustomFieldsByMessageTypeId(int id) =>
       DecompressCustomFields(customFieldContext.SelectByMessageTypeId(id));

   public List<CustomField> GetCustomFieldsBySystemId(int id) =>
       DecompressCustomFields(customFieldContext.SelectBySystemId(id));

   public List<CustomField> GetCustomFieldsByServiceId(int id) =>
       DecompressCustomFields(customFieldContext.SelectByServiceId(id));

   public List<CustomField> GetCustomFieldsByIntegrationId(int id) =>
       DecompressCustomFields(customFieldContext.SelectByIntegrationId(id));

   public void Delete(CustomField customField, Guid correlationId)
   {
      customFieldContext.Delete(customField, GetGuid(correlationId));

      DropRepositoryLists(RepositoryLists.Integrations);
   }

   public void Restore(CustomField customField, Guid correlationId)
   {
      customFieldContext.Restore(customField, GetGuid(correlationId));

      DropRepositoryLists(RepositoryLists.Integrations);
   }

   /// <summary>
   /// Returns the same list it was given, and null or empty lists come back untouched.
   /// </summary>
   List<CustomField> DecompressCustomFields(List<CustomField> customFields)
   {
      // Decompress the CustomValue
      if (customFields is not null && customFields.Count > 0)
      {
         // The return value of each call is discarded, so the list holds whatever state each call
         // leaves on its item.
         customFields.ForEach(cf => cf.DecompressCustomValuesFile());
      }
      return customFields;
   }

   /// <summary>
   /// Returns true only when SelectByName finds no field, so the check is exactly as strict as that
   /// lookup's name matching.
   /// </summary>
   public bool IsNameAvailable(string customFieldName)
   {
      var customField = customFieldContext.SelectByName(customFieldName);

      return customField is null;
   }

   #endregion
}
