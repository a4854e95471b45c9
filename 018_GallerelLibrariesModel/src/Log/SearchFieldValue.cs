/*
 * One value of a search field, linked by SearchFieldId to an optional SearchField object.
 */
using Gallerel.Libraries.Model.Config;
using System;

namespace Gallerel.Libraries.Model.Log;

public class SearchFieldValue
{
	public Guid SearchFieldValueId { get; set; }

	public int SearchFieldId { get; set; }
	public string Value { get; set; }
	public string Name { get; set; }

	public SearchField SearchField { get; set; }
}
