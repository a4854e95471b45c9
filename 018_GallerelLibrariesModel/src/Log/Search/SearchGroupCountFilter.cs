/*
 * Log search form of GroupCountFilter; it adds no members of its own.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Log.Search;

public class SearchGroupCountFilter : GroupCountFilter
{
}
