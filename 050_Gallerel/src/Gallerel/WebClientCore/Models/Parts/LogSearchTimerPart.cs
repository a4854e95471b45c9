/*
 * Timer settings. By default it calls timerExecuted, renders full size, pauses on click and
 * floats.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class LogSearchTimerPart
{
    public string Callback { get; set; } = "timerExecuted";

    public bool Small { get; set; } = false;

    public bool PauseOnClick { get; set; } = true;

    public bool Float { get; set; } = true;
}
