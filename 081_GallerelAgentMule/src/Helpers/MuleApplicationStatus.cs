namespace Gallerel.Agent.Mule.Helpers;

/// <summary>
/// Stores CloudHub Application statuses.
/// </summary>
public enum MuleApplicationStatus
{
    /// <summary>
    /// Status is STOPPED. Scrape Status OK, No Gap (Rule active). An application has been stopped successfully. The redeployment of stopped applications user action is required for them to resume running.
    /// </summary>
    STOPPED,

    /// <summary>
    /// Status is DESTROYED. Scrape Status OK, No Gap (Rule active). All the deployment targets are deleted.
    /// </summary>
    DESTROYED,

    /// <summary>
    /// Status is DEPLOYMENT_FAILURE. Scrape Status OK, Gap (No Rule). An application deployment has failed and there is a problem preventing a rollback.
    /// </summary>
    DEPLOYMENT_FAILURE,

    /// <summary>
    /// Status is DEPLOYMENT_FAILED. Scrape Status OK, Gap (No Rule). An application deployment has failed.
    /// </summary>
    DEPLOYMENT_FAILED,

    /// <summary>
    /// Status is NOT_RUNNING. Scrape Status OK, Gap (No Rule). An application is not running because no deployment targets are associated with the application.
    /// </summary>
    NOT_RUNNING,

    /// <summary>
    /// Status is UNDEPLOYED. Scrape Status OK, No Gap (Rule active). An application has been undeployed.
    /// </summary>
    UNDEPLOYED,

    /// <summary>
    /// Status is STARTING. Scrape Status OK, No Gap (Rule active). An application is starting to run.
    /// </summary>
    STARTING,

    /// <summary>
    /// Status is STOPPING. Scrape Status OK, No Gap (Rule active). su service is in the process of stopping deployments.
    /// </summary>
    STOPPING,

    /// <summary>
    /// Status is DEPLOYING. Scrape Status OK, No Gap (Rule active). An application is being deployed.
    /// </summary>
    DEPLOYING,

    /// <summary>
    /// Status is STARTED. Scrape Status OK, No Gap (Rule active). An application is running.
    /// </summary>
    STARTED,

    /// <summary>
    /// Status is RUNNING. Scrape Status OK, No Gap (Rule active).	An application is running
    /// </summary>
    RUNNING,

    /// <summary>
    /// Status is UPDATED. Scrape Status OK, No Gap (Rule active). The redeployment of the application has been successful.
    /// </summary>
    UPDATED,

    /// <summary>
    /// Status is APPLIED. Scrape Status OK, No Gap (Rule active). service has reconciled the app with the Kubernetes cluster.
    /// </summary>
    APPLIED
}
