/*
 * Exposes C4 component type listing, counting, searching, name checks and create, update and
 * delete as a service by forwarding each call unchanged to one C4ComponentTypes data object. Every
 * method shares that object, which one constructor builds from the connection string and user and
 * the other takes from the caller.
 */
namespace Gallerel.Libraries.Core;

using System.Collections.Generic;
using System.Threading.Tasks;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

public class C4ComponentTypeRepository : BaseManager, IC4ComponentTypeService
{
	private readonly C4ComponentTypes _c4ComponentTypesContext;

	public C4ComponentTypeRepository(string connectionString, string currentUser)
		: base(connectionString, currentUser)
	{
		_c4ComponentTypesContext = new C4ComponentTypes(connectionString, currentUser);
	}

	/// <summary>
	/// Uses the caller's instance as given instead of building one from the connection string and
	/// user.
	/// </summary>
	public C4ComponentTypeRepository(string connectionString, string currentUser, C4ComponentTypes c4ComponentTypes)
		: base(connectionString, currentUser)
	{
		_c4ComponentTypesContext = c4ComponentTypes;
	}

	/// <summary>
	/// Paging defaults to -1 and ordering to Category, SortOrder, then Name ascending;
	/// SelectAllAsync decides what -1 means.
	/// </summary>
	public Task<List<C4ComponentTypeModel>> GetAllAsync(
		string search = null,
		string category = null,
		int numberOfItems = -1,
		int page = -1,
		string orderBy = "Category ASC, SortOrder ASC, Name ASC")
	{
		return _c4ComponentTypesContext.SelectAllAsync(search, category, numberOfItems, page, orderBy);
	}

	/// <summary>
	/// Takes the same filters as GetAllAsync but no paging.
	/// </summary>
	public Task<int> CountAllAsync(string search = null, string category = null)
	{
		return _c4ComponentTypesContext.CountAllAsync(search, category);
	}

	public Task<List<C4ComponentTypeModel>> SearchAsync(string searchTerm)
	{
		return _c4ComponentTypesContext.SearchByNameAsync(searchTerm);
	}

	public Task<bool> IsNameAvailableAsync(string name, int? excludeId = null)
	{
		return _c4ComponentTypesContext.IsNameAvailableAsync(name, excludeId);
	}

	public Task<C4ComponentTypeModel> GetByIdAsync(int typeId)
	{
		return _c4ComponentTypesContext.SelectByIdAsync(typeId);
	}

	/// <summary>
	/// Each write passes correlationId through alongside the model or id.
	/// </summary>
	public Task<C4ComponentTypeModel> InsertAsync(C4ComponentTypeModel model, System.Guid correlationId)
	{
		return _c4ComponentTypesContext.InsertAsync(model, correlationId);
	}

	public Task<C4ComponentTypeModel> UpdateAsync(C4ComponentTypeModel model, System.Guid correlationId)
	{
		return _c4ComponentTypesContext.UpdateAsync(model, correlationId);
	}

	public Task DeleteAsync(int typeId, System.Guid correlationId)
	{
		return _c4ComponentTypesContext.DeleteAsync(typeId, correlationId);
	}
}
