/*
 * Lists the evaluation modes; None is 0, so an unset field defaults to None.
 */
namespace Gallerel.Agent.Azure.Settings.Enums;

public enum EvaluationType
{
    None = 0,
    Fixed = 1,
    Percent = 2,
    ComesFirst = 3
}
