/*
 * Chooses between Created and Modified time; no member has the value 0, so
 * default(TimeEvaluationType) names neither.
 */
namespace Gallerel.Agent.Azure.Settings.Enums;

public enum TimeEvaluationType
{
    Created = 1,
    Modified = 2
}
