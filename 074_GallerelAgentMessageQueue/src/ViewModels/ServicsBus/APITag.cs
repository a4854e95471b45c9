/*
 * Holds two strings, a tag name and its display name, with no logic.
 */
namespace Gallerel.Agent.MessageQueue.ViewModels.ServicsBus
{
    public class APITag
    {
        public string TagName { get; set; }
        public string DisplayName { get; set; }
    }
}
