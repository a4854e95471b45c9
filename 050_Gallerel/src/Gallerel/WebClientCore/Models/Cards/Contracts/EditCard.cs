/*
 * Abstract card for editing, whose IsReadOnly state is derived from JSManager rather than stored.
 */
namespace Gallerel.WebClientCore.Models.Cards.Contracts
{
/// <summary>
/// Card definition.
/// </summary>
public abstract class EditCard : BaseCard
	{
		private string jsManager;
		public string NgModel { get; set; }

		public string JSManager 
		{ 
			get
			{
				// When PermittedCreateOrModify reports NotPermitted, JSManager reads as null
				// whatever was assigned. That makes IsReadOnly true.
				if (PermittedCreateOrModify != null && PermittedCreateOrModify.NotPermitted) return null;

				return jsManager;
			}
			set
			{
				jsManager = value;
			}
		}
		public bool IsReadOnly => string.IsNullOrWhiteSpace(JSManager);
		public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
	}
}
