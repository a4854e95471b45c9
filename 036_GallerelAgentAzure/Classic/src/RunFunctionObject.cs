/*
 * Adds a settable FunctionKey string to whatever InvokeObject already carries.
 */
namespace Gallerel.Agent.Azure
{
    public class RunFunctionObject : InvokeObject
    {
        public string FunctionKey { get; set; }
    }
}
