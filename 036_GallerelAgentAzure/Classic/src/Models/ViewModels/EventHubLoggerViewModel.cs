using Gallerel.Libraries.Azure.Models.ApiManagementServices;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
	/// <summary>
	/// View model for an instance of a Logger in Event Hub.
	/// </summary>
	/// <seealso cref="BaseViewModel" />
	public class EventHubLoggerViewModel : BaseViewModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EventHubLoggerViewModel"/> class.
		/// </summary>
		/// <param name="loggerContract">The logger contract.</param>
		/// <param name="credentialName">Name of the credential.</param>
		/// <param name="credentialConnString">The credential connection string.</param>
		public EventHubLoggerViewModel(LoggerContract loggerContract, string credentialName, string credentialConnString)
		{
			// All values are copied once at construction. Later changes to the contract are not
			// reflected.
			this.CredentialName = credentialName;
			// The credential connection string is carried into the view model as given.
			this.CredentialConnString = credentialConnString;
			// loggerContract.Properties must be non-null or construction throws.
			this.Description = loggerContract.Properties.Description;
			this.IsBuffered = loggerContract.Properties.IsBuffered;
			this.LoggerName = loggerContract.Name;
			this.LoggerType = loggerContract.Properties.LoggerType;
			this.ResourceId = loggerContract.Properties.ResourceId;
		}

		/// <summary>
		/// Gets the credential conn string.
		/// </summary>
		/// <value>
		/// The credential conn string.
		/// </value>
		public string CredentialConnString { get; private set; }

		/// <summary>
		/// Gets the name of the credential.
		/// </summary>
		/// <value>
		/// The name of the credential.
		/// </value>
		public string CredentialName { get; private set; }

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		public string Description { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance is buffered.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is buffered; otherwise, <c>false</c>.
		/// </value>
		public bool IsBuffered { get; private set; }

		/// <summary>
		/// Gets the name of the logger.
		/// </summary>
		/// <value>
		/// The name of the logger.
		/// </value>
		public string LoggerName { get; private set; }

		/// <summary>
		/// Gets the type of the logger.
		/// </summary>
		/// <value>
		/// The type of the logger.
		/// </value>
		public string LoggerType { get; private set; }

		/// <summary>
		/// Gets the resource unique identifier.
		/// </summary>
		/// <value>
		/// The resource unique identifier.
		/// </value>
		public string ResourceId { get; private set; }
	}
}
