namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    /// <summary>
    /// Select2 time interval picker.
    /// </summary>
    public class TimeIntervalPart : DefaultPart
    {
        /// <summary>Time interval options selection help tooltip placed outside of the div selector: Example: <code>@TimeIntervalHelper</code></summary>
        public string TimeIntervalHelper { get; set; }


        /// <summary>True if the <i>Custom</i> interval button should not be shown in the component.</summary>
        public bool OnlyOneTimeInterval { get; set; }
    }
}
