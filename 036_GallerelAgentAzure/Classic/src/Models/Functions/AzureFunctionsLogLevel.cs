namespace Gallerel.Agent.Azure.Models.Functions
{
	/// <summary>
	/// AzureFunctionsLogLevel
	/// </summary>
	public static class AzureFunctionsLogLevel
	{
		/// <summary>
		/// Gets the Critical
		/// </summary>
		/// <value>The Critical string value.</value>
		public static string Critical { get { return "Critical"; } }

		/// <summary>
		/// Gets the Debug
		/// </summary>
		/// <value>The Debug string value.</value>
		public static string Debug { get { return "Debug"; } }

		/// <summary>
		/// Gets the Error
		/// </summary>
		/// <value>The Error string value.</value>
		public static string Error { get { return "Error"; } }

		/// <summary>
		/// Gets the Information
		/// </summary>
		/// <value>The Information string value.</value>
		public static string Information { get { return "Information"; } }

		/// <summary>
		/// Gets the None
		/// </summary>
		/// <value>The None string value.</value>
		public static string None { get { return "None"; } }

		/// <summary>
		/// Gets the Trace
		/// </summary>
		/// <value>The Trace string value.</value>
		public static string Trace { get { return "Trace"; } }

		/// <summary>
		/// Gets the Warning
		/// </summary>
		/// <value>The Warning string value.</value>
		public static string Warning { get { return "Warning"; } }
	}
}
