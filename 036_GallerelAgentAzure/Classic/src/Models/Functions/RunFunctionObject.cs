namespace Gallerel.Agent.Azure.Models.Functions
{
	/// <summary>
	/// Class RunFunctionObject.
	/// </summary>
	public class RunFunctionObject : InvokeObject
	{
		/// <summary>
		/// Gets or sets the function key.
		/// </summary>
		/// <value>The function key.</value>
		public string FunctionKey { get; set; }
	}
}
