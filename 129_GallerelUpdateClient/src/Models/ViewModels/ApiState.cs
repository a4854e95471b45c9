/*
 * Declares ApiState with four states, and None is the default value.
 */
namespace Gallerel.UpdateClient.Models.ViewModels
{
    public enum ApiState
    {
        None,
        Loading,
        OK,
        Error
    }
}
