/*
 * Lists the ways a threshold can be evaluated, starting with None.
 */
namespace Gallerel.Agent.Azure.Base.Models.Settings
{
    public enum EvaluationType
    {
        None, Fixed, Percent, ComesFirst
    }
}
