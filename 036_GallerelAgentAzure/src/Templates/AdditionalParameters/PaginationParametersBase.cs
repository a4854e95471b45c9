namespace Gallerel.Agent.Azure.Templates.AdditionalParameters
{
	/// <summary>
	/// This is an example on how you can apply additional parameters to you routes.
	/// </summary>
	public abstract class PaginationParametersBase
	{
	}
}
