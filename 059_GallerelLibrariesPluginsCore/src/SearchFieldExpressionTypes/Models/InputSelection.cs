/*
 * Holds a start position by line and character, and an end position whose parts may be null.
 */
namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Models
{
    public class InputSelection
    {
        public int StartLine { get; set; }

        public int StartChar { get; set; }

        public int? EndLine { get; set; }

        public int? EndChar { get; set; }
    }
}
