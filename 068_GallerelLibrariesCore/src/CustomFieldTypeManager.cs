/*
 * Reads custom field types through one data context created in the constructor, offering paged
 * lists, counts and lookup by id. Unlike the custom field manager it has no writes and does no
 * decompression. Results pass straight through from the context, and lists are copied with ToList.
 */
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public class CustomFieldTypeManager : Interfaces.BaseManager
{
   #region Properties

   readonly CustomFieldTypes customFieldTypeContext;

   #endregion

   #region Constructors/Destructor

   /// <summary>
   /// Constructor
   /// </summary>
   /// <param name="connectionString"></param>
   /// <param name="domainUser"></param>
   public CustomFieldTypeManager(string connectionString, string domainUser) : base(connectionString, domainUser) =>
       customFieldTypeContext = new CustomFieldTypes(connectionString, domainUser);

   #endregion

   #region Methods

   /// <summary>
   /// Passing true here and false in GetAllActive is the only difference between the two methods,
   /// and the same flag separates CountAll from CountAllActive.
   /// </summary>
   public IList<CustomFieldType> GetAll(int numberOfItems, int page, string filter = "") =>
       customFieldTypeContext.SelectAll(true, numberOfItems, page, filter).ToList();

   public IList<CustomFieldType> GetAllActive(int numberOfItems, int page, string filter = "") =>
       customFieldTypeContext.SelectAll(false, numberOfItems, page, filter).ToList();

   public int CountAll(string filter = "") => customFieldTypeContext.CountAll(true, filter);

   public int CountAllActive(string filter = "") => customFieldTypeContext.CountAll(false, filter);

   /// <summary>
   /// Forwards unchanged to GetById.
   /// </summary>
   [Obsolete("Use GetById")]
   public CustomFieldType GetByKey(int customFieldTypeId) =>
       GetById(customFieldTypeId);

   public CustomFieldType GetById(int customFieldTypeId) =>
       customFieldTypeContext.SelectById(customFieldTypeId);

   #endregion
}
