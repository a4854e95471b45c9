using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
	/// <summary>
	/// Export (download) button for an Angular-bound item, either as a standalone button or as a
	/// dropdown entry.
	/// </summary>
	public class ExportButtonPart : BasePart
	{
		/// <summary>
		/// ngShow value to hide or show the element.
		/// </summary>
		public string NgShow { get; set; }

		/// <summary>
		/// NgId value that targets the correct angular Object.
		/// </summary>
		public string NgId { get; set; }

		/// <summary>
		/// Type value that says what endpoint to invoke from angular.
		/// </summary>
		public string Type { get; set; }

		/// <summary>
		/// Hide or show this element from angular.
		/// </summary>
		public string NgIf { get; set; }

		/// <summary>
		/// Value indicates that this element will be part of a dropdown menu, or Split button.
		/// This part will display no other UI elements, just a <c>li</c> containing the main Download option.
		/// </summary>
		public bool PartOfDropdown { get; set; } = false;

		/// <summary>
		/// Generates the NgIf html parameter based on the <see cref="NgIf" /> value.
		/// </summary>
		public string NgIfHtml
		{
			// Yields an empty string rather than an empty attribute, so the view can write the
			// value unconditionally.
			get
			{
				if (!string.IsNullOrWhiteSpace(NgIf))
				{
					return "ng-if=\"" + NgIf + "\"";
				}
				return "";
			}
		}

		/// <summary>
		/// Explicit form: every Angular expression is supplied by the caller unchanged.
		/// </summary>
		public ExportButtonPart(string ngShow, string id, string type, bool partOfDropdown = false, string ngIf = null)
		{
			this.NgShow = ngShow;
			this.NgId = id;
			this.Type = type;
			this.NgIf = ngIf;
			this.PartOfDropdown = partOfDropdown;
		}

		/// <summary>
		/// Derives every expression from a camelCase item name. For "integration": NgShow
		/// "!integration.IsDeleted", NgId "integration.IntegrationId", Type "Integrations", NgIf
		/// "!addintegration". The name must be non-empty, because itemName[0] throws on "".
		/// </summary>
		public ExportButtonPart(string itemName, bool partOfDropdown = false)
		{
			this.NgShow = "!" + itemName + ".IsDeleted";
			this.Type = itemName[0].ToString().ToUpperInvariant() + itemName.Substring(1);
			// NgId is built here, before the plural "s" is appended to Type on the next line;
			// reversing the two lines would produce "IntegrationsId".
			this.NgId = itemName + "." + Type + "Id";
			this.Type = this.Type + "s";
			// Dropdown entries get no ng-if, so they are not hidden while an item is being added.
			this.NgIf = partOfDropdown ? null : "!add" + itemName;
			this.PartOfDropdown = partOfDropdown;
		}
	}
}
