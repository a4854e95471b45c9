/*
 * Supplies the name, clear option and loading texts for an API call status display, returning the
 * texts as HTML strings. Texts set by callers are HTML-encoded before output, while the built-in
 * defaults are emitted as written.
 */
using Microsoft.AspNetCore.Html;
using System.Web;

namespace Gallerel.WebClientCore.Models.Parts;

public class ApiCallStatusPart
{
	public string Name { get; set; } = null!;
	public bool AllowClear { get; set; } = false;

   public string? LoadingText { get; set; } = null;

   private const string DefaultLoading = "Loading...";

	public HtmlString GetLoadingText()
	{
		if(LoadingText == null)
		{
			return new HtmlString(DefaultLoading);
		}
		else
		{
         return new HtmlString(HttpUtility.HtmlEncode(LoadingText));
      }
   }

   public string? LoadingDescription { get; set; } = null;
   public string? LoadingDescriptionHtml { get; set; } = null;

   private const string DefaultLoadingDescription = "Communicating with the server";

	/// <summary>
	/// Checks in order: raw HTML wins and is emitted unencoded, then the plain-text description is
	/// encoded, and with neither set the default sentence is used.
	/// </summary>
	public HtmlString GetLoadingDescription()
	{
		if(LoadingDescriptionHtml != null)
		{
         return new HtmlString(LoadingDescriptionHtml);
		}
		else if(LoadingDescription != null)
		{
         return new HtmlString(HttpUtility.HtmlEncode(LoadingDescription));
      }
      else
		{
         return new HtmlString(DefaultLoadingDescription);
      }
   }
}
