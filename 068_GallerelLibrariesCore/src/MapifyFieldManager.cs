/*
 * Looks up MapifyField records by id or name through a MapifyFields context, without the caching
 * or base-class helpers the other managers use.
 */
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public class MapifyFieldManager
{
	private readonly MapifyFields mapifyFieldContext;

	public MapifyFieldManager(string connectionString, string domainUser)
	{
		mapifyFieldContext = new MapifyFields(connectionString, domainUser);
	}

	public MapifyField GetById(int eventCommentId)
	{
		return mapifyFieldContext.SelectById(eventCommentId);
	}

	public MapifyField GetByName(string name)
	{
		return mapifyFieldContext.SelectByName(name);
	}
}
