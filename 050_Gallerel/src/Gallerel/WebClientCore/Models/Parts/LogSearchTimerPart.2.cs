namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Options for the log search auto-refresh timer.
    /// </summary>
    public class LogSearchTimerPart
    {
        /// <summary>If you want the component to take up less room vertically on the screen.</summary>
        public bool Small { get; set; }

        /// <summary>
        /// Scope function called each time the timer fires.
        /// </summary>
        public string Callback { get; set; } = "timerExecuted";

        /// <summary>Whether clicking anywhere on the content of this timer component should pause it too. Default <c>true</c>.</summary>
        public bool PauseOnClick { get; set; } = true;

        /// <summary>When <c>true</c>, the inner <c>nd-timer</c> element gets <c>class="float-right"</c> in addition to <c>n-timer-panel</c>. Default <c>true</c>.</summary>
        public bool Float { get; set; } = true;
    }
}
