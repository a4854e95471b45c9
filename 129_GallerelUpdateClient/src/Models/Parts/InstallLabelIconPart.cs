/*
 * Values for an install label icon, holding only its NgModel binding.
 */
namespace Gallerel.UpdateClient.Models.Parts
{
	public class InstallLabelIconPart
	{
		public InstallLabelIconPart() { }

		public InstallLabelIconPart(string ngModel)
		{
			NgModel = ngModel;
		}

		public string NgModel { get; set; }
	}
}
