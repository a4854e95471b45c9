/*
 * Lists functions, fetches one by name, and enables or disables one by name, returning a bool.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Managers
{
	public interface IFunctionsManager
	{
		bool Disable(string functionName);
		bool Enable(string functionName);
		List<object> GetAll();
		object GetByName(string functionName);
	}
}
