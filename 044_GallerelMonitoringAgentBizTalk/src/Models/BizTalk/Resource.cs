/*
 * Declares an empty resource model with no members of its own.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.BizTalk;

public class Resource
{
}
