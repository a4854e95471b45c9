/*
 * Builds the catalogue of IBM MQ object categories that the agent reports, one factory method per
 * kind of MQ object. Each method returns a new Category that pairs an identifier from
 * MessageQueueCategories with a display name and a short description. There are ten categories in
 * all: queue manager, local queue, alias queue, topic, listener, channel, client connection,
 * cluster queue, remote queue and model queue. The first four carry descriptive text and the other
 * six have an empty description. The class keeps no state, so the methods can be called in any
 * order.
 */
using System.Runtime.CompilerServices;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.IBMMQ.Models;

namespace Gallerel.MonitoringAgent.IBMMQ.Helpers
{
  public static class CategoriesHelper
  {
    /// <summary>
    /// Each call builds a fresh Category, so a caller that changes the returned object does not
    /// affect the next call.
    /// </summary>
    internal static Category CreateCategoryWebSphereMqManager()
    {
      return new Category()
      {
        CategoryId = MessageQueueCategories.WebSphereMqQueueManager, 
        Name = "Queue Manager", 
        Description = "WebSphere Queue managers provide queue and topic services to applications"
      };
    }

    /// <summary>
    /// The display name is "Local Queue" and the identifier is WebSphereMqLocalQueue, so ordinary
    /// queues are grouped as local queues.
    /// </summary>
    internal static Category CreateCategoryWebSphereMqQueue()
    {
      return new Category()
      {
        CategoryId = MessageQueueCategories.WebSphereMqLocalQueue, 
        Name = "Local Queue", 
        Description = "A WebSphere MQ queue is a named object on which applications can put messages, and from which applications can get messages"
      };
    }

    internal static Category CreateCategoryWebSphereMqAliasQueue()
    {
      return new Category()
      {
        CategoryId = MessageQueueCategories.WebSphereMqAliasQueue, 
        Name = "Alias Queue", 
        Description = "An alias queue is a WebSphere® MQ object that you can use to access another queue or a topic. This means that more than one program can work with the same queue, accessing it using different names"
      };
    }

    internal static Category CreateCategoryWebSphereMqTopic()
    {
      return new Category()
      {
        CategoryId = MessageQueueCategories.WebSphereMqTopic, 
        Name = "Topic", 
        Description = "A topic is the subject of the information that is published in a publish/subscribe message"
      };
    }

    /// <summary>
    /// This and the five methods after it set Description to string.Empty rather than null, so
    /// consumers always receive a string.
    /// </summary>
    internal static Category CreateCategoryWebSphereMqListener()
    {
      return new Category()
      {
        CategoryId = MessageQueueCategories.WebSphereMqListener, 
        Name = "Listener", 
        Description = string.Empty
      };
    }

    internal static Category CreateCategoryWebSphereMqChannel()
    {
      return new Category()
      {
        CategoryId = MessageQueueCategories.WebSphereMqChannel, 
        Name = "Channel", 
        Description = string.Empty
      };
    }

    internal static Category CreateCategoryWebSphereMqClientConnection()
    {
      return new Category()
      {
        CategoryId = MessageQueueCategories.WebSphereMqClientConnection, 
        Name = "Client Connection", 
        Description = string.Empty
      };
    }

    internal static Category CreateCategoryWebSphereMqClusterQueue()
    {
      return new Category()
      {
        CategoryId = MessageQueueCategories.WebSphereMqClusterQueue, 
        Name = "Cluster Queue", 
        Description = string.Empty
      };
    }

    internal static Category CreateCategoryWebSphereMqRemoteQueue()
    {
      return new Category()
      {
        CategoryId = MessageQueueCategories.WebSphereMqRemoteQueue, 
        Name = "Remote Queue", 
        Description = string.Empty
      };
    }

    internal static Category CreateCategoryWebSphereMqModelQueue()
    {
      return new Category()
      {
        CategoryId = MessageQueueCategories.WebSphereMqModelQueue, 
        Name = "Model Queue", 
        Description = string.Empty
      };
    }
  }
}
