/*
 * Presents one Data Factory item with display strings and a portal link; the Icon property picks
 * an icon class from the inherited CategoryName.
 */
namespace Gallerel.Agent.Azure.Models.ViewModels
{
	/// <summary>
	/// ViewModel for an Azure Data Factory.
	/// </summary>
	/// <seealso cref="Gallerel.Agent.Azure.Models.ViewModels.BaseViewModel" />
	public class DataFactoryViewModel : BaseViewModel
	{
		public string ActionName { get; set; }
		public string ConfigurationName { get; set; }
		public string Created { get; set; }
		public string CreatedUTC { get; set; }
		public string DataFactoryLink { get; set; }
		public string DataFactoryName { get; set; }
		public string DataFactoryType { get; set; }
		public bool IsDataFactory { get; set; }

		/// <summary>
		/// Gets the icon.
		/// </summary>
		/// <value>
		/// The icon.
		/// </value>
		public string Icon
		{
			get
			{
				// The factory icon is the default. Only the two pipeline category names, matched
				// exactly and with case, switch it to fa-bars; for example, "data factory
				// pipeline" keeps the factory icon.
				var icon = "far fa-fw fa-industry-windows";

				switch (this.CategoryName)
				{
					case "Data Factory Pipeline":
					case "Data Factory Pipeline - Failed Run":
						icon = "far fa-fw fa-bars";
						break;
					default: break;
				}
				return icon;
			}
		}
		
		public string PublicNetworkAccess { get; set; }
	}
}
