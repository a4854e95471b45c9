/*
 * Holds one file-share row for display. The caller fills the public fields, and the view reads a
 * URL-encoded path, a status label and an icon class, all derived from those fields.
 */
namespace Gallerel.Agent.Azure.Models.ViewModels
{
	using Gallerel.Libraries.Contracts.DataContracts;

	using System.Web;

	/// <summary>
	/// Model for a single Azure Storage File Share row.
	/// </summary>
	/// <seealso cref="Gallerel.Agent.Azure.Models.ViewModels.BaseViewModel" />
	public class FileRowViewModel : BaseViewModel
	{
		public string FullPath;		
		public string FullName;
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
		/// The path is encoded on each read, so changes to FullPath show up; a null FullPath gives
		/// null.
		/// </summary>
		public string FullPathEncoded => HttpUtility.UrlEncode(FullPath);

		/// <summary>
		/// Only Warning, Error and Unavailable produce text; Success and any other code give an
		/// empty string.
		/// </summary>
		public string State
		{
			get
			{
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
		/// Every icon class has the far and fa-fw prefixes for a fixed-width glyph. Unavailable
		/// reuses the Error glyph without a color class.
		/// </summary>
		public string Icon
		{
			get
			{
				if (this.StatusCode == ResourceStatusCode.Success)
				{
					return "far fa-fw fa-circle-check text-success";
				}

				if (this.StatusCode == ResourceStatusCode.Warning)
				{
					return "far fa-fw fa-exclamation-triangle text-warning";
				}

				if (this.StatusCode == ResourceStatusCode.Error)
				{
					return "far fa-fw fa-times-circle text-danger";
				}
				
				if (this.StatusCode == ResourceStatusCode.Unavailable)
				{
					return "far fa-fw fa-times-circle";
				}

				return string.Empty;
			}
		}
	}
}
