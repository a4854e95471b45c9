/*
 * Supplies a StandardWorkflowHandlerBase through Get, like the consumption workflow factory.
 */
namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.StandardWorkflow
{
    public interface IStandardWorkflowHandlerFactory
    {
        StandardWorkflowHandlerBase Get();
    }
}
