/*
 * Holds the options for a content search and replace with its replacement text; the apply variant
 * also carries a list of selections.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Core.ContentSearch;

namespace Gallerel.WebApiCore.ApiControllers.Dtos;

public class ContentReplaceRequestDto
{
	public string Q { get; set; }
	public string Mode { get; set; }
	public List<int> DocumentTypes { get; set; }
	public bool MatchCase { get; set; }
	public bool WholeWord { get; set; }
	public string Replacement { get; set; }
}

public sealed class ContentReplaceApplyRequestDto : ContentReplaceRequestDto
{
	public List<ContentReplaceSelection> Selections { get; set; }
}
