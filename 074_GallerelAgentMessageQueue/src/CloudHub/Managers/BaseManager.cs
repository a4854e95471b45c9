/*
 * Abstract base that hands derived managers one shared connection manager; each constructor fills
 * only its own field and leaves the other null.
 */
namespace Gallerel.Agent.MessageQueue.CloudHub.Managers;

public abstract class BaseManager
{
    #region Properties

    internal CloudHubConnectionManager cloudHubConnectionManager;
    internal AnypointMqConnectionManager anypointMqConnectionManager;

    #endregion

    /// <summary>
    /// The ref parameter stores the current object; reassigning the caller's variable later does
    /// not update this field.
    /// </summary>
    public BaseManager(ref CloudHubConnectionManager cloudHubConnectionManager)
    {
        this.cloudHubConnectionManager = cloudHubConnectionManager;
    }

    public BaseManager(ref AnypointMqConnectionManager anypointMqConnectionManager)
    {
        this.anypointMqConnectionManager = anypointMqConnectionManager;
    }
}
