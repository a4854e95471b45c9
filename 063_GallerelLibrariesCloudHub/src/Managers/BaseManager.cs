namespace Gallerel.Libraries.CloudHub.Managers
{
	/// <summary>
	/// Base Manager
	/// </summary>
	public abstract class BaseManager
	{
		/// <summary>
		/// Each constructor sets only the connection managers it takes, so the others stay null and
		/// a manager built with the wrong one fails on first use.
		/// </summary>
		internal CloudHubConnectionManager cloudHubConnectionManager;
		internal HybridConnectionManager hybridConnectionManager;
		internal AnypointMqConnectionManager anypointMqConnectionManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseManager"/> class.
		/// </summary>
		/// <param name="cloudHubConnectionManager">The cloud hub connection manager.</param>
		public BaseManager(ref CloudHubConnectionManager cloudHubConnectionManager)
		{
			this.cloudHubConnectionManager = cloudHubConnectionManager;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseManager"/> class.
		/// </summary>
		/// <param name="cloudHubConnectionManager">Connection manager.</param>
		public BaseManager(ref CloudHubConnectionManager cloudHubConnectionManager, ref HybridConnectionManager hybridConnectionManager)
		{
			this.cloudHubConnectionManager = cloudHubConnectionManager;
			this.hybridConnectionManager = hybridConnectionManager;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseManager"/> class.
		/// </summary>
		/// <param name="anypointMqConnectionManager">The anypoint mq connection manager.</param>
		public BaseManager(ref AnypointMqConnectionManager anypointMqConnectionManager)
		{
			this.anypointMqConnectionManager = anypointMqConnectionManager;
		}
	}
}
