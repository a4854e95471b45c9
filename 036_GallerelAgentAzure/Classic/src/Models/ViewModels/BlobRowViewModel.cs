/*
 * Holds one blob row for display. The caller fills the public fields, and the view reads values
 * derived from them: a URL-encoded path, a JSON-safe path, and a status label and icon class
 * chosen from StatusCode.
 */
namespace Gallerel.Agent.Azure.Models.ViewModels
{
	using Gallerel.Libraries.Contracts.DataContracts;

	using System.Web;

	/// <summary>
	/// Model for a single Azure Storage Blob Container row.
	/// </summary>
	/// <seealso cref="Gallerel.Agent.Azure.Models.ViewModels.BaseViewModel" />
	public class BlobRowViewModel : BaseViewModel
	{
		public string	FullPath,
						FullName;
		public ResourceStatusCode StatusCode;
		public string LastModifiedLocalDateTime,
						LastModifiedDateTime,
						CreatedLocalDateTime,
						CreatedDateTime;
		public string DurationModified,
						DurationCreated;
		public string HideActions;
		public string Size;
	
		/// <summary>
		/// UrlEncode runs on every read, so later changes to FullPath show up; for example, spaces
		/// become '+', and a null FullPath gives null.
		/// </summary>
		public string FullPathEncoded => HttpUtility.UrlEncode(FullPath);
		public string FullPathJsonFriendly => RowItemBase.JsonSafe(FullPath);

		/// <summary>
		/// Only Warning, Error and Unavailable produce text; Success and any other code give an
		/// empty label.
		/// </summary>
		public string State 
		{
			get {
				if (this.StatusCode == ResourceStatusCode.Warning)
				{
					return "Warning";
				}

				if (this.StatusCode == ResourceStatusCode.Error)
				{
					return "Error";
				}

				if (this.StatusCode == ResourceStatusCode.Unavailable)
				{
					return "Unavailable";
				}

				return string.Empty;
			} 
		}

		/// <summary>
		/// Each listed status maps to its own icon class. Unavailable uses the same glyph as Error
		/// but has no color class, and codes not listed give an empty string.
		/// </summary>
		public string Icon 
		{
			get {
				if (this.StatusCode == ResourceStatusCode.Success)
				{
					return "fa-circle-check text-success";
				}

				if (this.StatusCode == ResourceStatusCode.Warning)
				{
					return "fa-exclamation-triangle text-warning";
				}

				if (this.StatusCode == ResourceStatusCode.Error)
				{
					return "fa-times-circle text-danger";
				}
				
				if (this.StatusCode == ResourceStatusCode.Unavailable)
				{
					return "fa-times-circle";
				}

				return string.Empty;
			} 
		}
	}
}
