/*
 * Adds a time-interval helper name and a single-interval switch to the default select options.
 */
namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    public class TimeIntervalPart : DefaultPart
    {
        public string TimeIntervalHelper { get; set; }

        public bool OnlyOneTimeInterval { get; set; }
    }
}
