/*
 * Passes "autoHealingState" to the select director base constructor and adds an icon helper name.
 */
using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class AutoHealingStatePart : Base.SelectDirectorPart
    {
        public AutoHealingStatePart() : base("autoHealingState")
        {

        }

        public string IconHelper { get; set; }
    }
}
