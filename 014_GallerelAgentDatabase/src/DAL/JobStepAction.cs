/*
 * Step actions are numbered 1 to 4, so the default value 0 has no name.
 */
namespace Gallerel.Agent.Database.DAL;

public enum JobStepAction
{
    QuitWithSuccess = 1,
    QuitWithFailure = 2,
    GoToNext = 3,
    GoToStep = 4
}
