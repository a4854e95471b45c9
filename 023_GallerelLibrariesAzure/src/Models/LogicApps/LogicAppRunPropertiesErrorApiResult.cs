/*
 * Run-level error whose code and message become errorCode and errorMessage on LogicAppRun.
 */
namespace Gallerel.Libraries.Azure.Models.LogicApps
{
    internal class LogicAppRunPropertiesErrorApiResult
    {
        public string code { get; set; }

        public string message { get; set; }
    }
}
