using Gallerel.Libraries.Azure.Models.ContainerApps;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
	/// <summary>
	/// Models the view presenting an Azure Container App.
	/// </summary>
	public class ContainerAppViewModel
    {
		private readonly ContainerApp containerApp;

		/// <summary>
		/// Initializes a new instance of the <see cref="ContainerAppViewModel" /> class.
		/// </summary>
		/// <param name="containerApp">The container application.</param>
		public ContainerAppViewModel(ContainerApp containerApp)
        {
			// The wrapped app is read lazily by every property, so a null argument fails on first
			// access rather than here.
			this.containerApp = containerApp;
		}

        public string Name
        {
			get
			{
				return this.containerApp.Name;
			}
        }
		
		/// <summary>
		/// Gets the link to azure portal.
		/// </summary>
		/// <value>
		/// The link to azure portal.
		/// </value>
		public string LinkToAzurePortal
		{
			get
			{
				// The Id is appended directly after "#resource", so it must begin with '/' to form
				// a valid portal path.
				return "https://portal.azure.com/#resource" + containerApp.Id;
			}
		}

		/// <summary>
		/// Gets the running status.
		/// </summary>
		/// <value>
		/// The running status.
		/// </value>
		public string RunningStatus
		{
			get
			{
				return containerApp.Properties.RunningStatus;
			}
		}

		/// <summary>
		/// Gets the running status icon.
		/// </summary>
		/// <value>
		/// The running status icon.
		/// </value>
		public string RunningStatusIcon
		{
			get
			{
				// Matching is exact and case-sensitive. Any other text, including null, falls to
				// the question-mark icon. Null Properties throws.
				switch (containerApp.Properties.RunningStatus)
				{
					case "Running":
						return "fas fa-fw fa-circle-check text-success ";

					case "Stopped":
						return "fas fa-fw fa-circle-stop text-danger";

					default:
						return "fas fa-fw fa-question-circle text-warning";
				}
			}
		}
	}
}
