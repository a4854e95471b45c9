/*
 * Base class holding only a Name; the assembly and runtime-configuration view models inherit it.
 */
namespace Gallerel.MonitoringAgent.BizTalk.ViewModels
{
    public class NamedItemViewModel
    {
        public string Name { get; set; }
    }
}
