/*
 * Builds the standard workflow handler chain once, at construction, and hands out its first link.
 */
namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.StandardWorkflow;

public class StandardWorkflowHandlerFactory : IStandardWorkflowHandlerFactory
{
	/// <summary>
	/// Head of the chain; each later link is reached only through SetSuccessor.
	/// </summary>
	private readonly StandardWorkflowHandlerBase _chain;
	public StandardWorkflowHandlerFactory(
		ActiveInAzureStandardWorkflowHandler activeInAzureStandardWorkflowHandler,
		ActiveInConfigStandardWorkflowHandler activeInConfigStandardWorkflowHandler,
		ActiveStandardWorkflowHandler activeStandardWorkflowHandler,
		InActiveStandardWorkflowHandler inActiveInConfigStandardWorkflowHandler)
	{
		// Build the chain of responsibility
		activeInAzureStandardWorkflowHandler.SetSuccessor(activeInConfigStandardWorkflowHandler);
		// The order runs ActiveInAzure, then ActiveInConfig, then Active, then InActive. InActive
		// gets no successor, so it is the last link.
		activeInConfigStandardWorkflowHandler.SetSuccessor(activeStandardWorkflowHandler);
		activeStandardWorkflowHandler.SetSuccessor(inActiveInConfigStandardWorkflowHandler);

		_chain = activeInAzureStandardWorkflowHandler; // Starting point of the chain  
	}

	/// <summary>
	/// Every call returns the same chain instance built in the constructor.
	/// </summary>
	public StandardWorkflowHandlerBase Get() => _chain;
}
