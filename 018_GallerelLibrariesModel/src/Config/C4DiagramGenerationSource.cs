/*
 * Names the generation sources a diagram element can have and checks whether a filter value is one
 * of them.
 */
namespace Gallerel.Libraries.Model.Config
{
    public static class C4DiagramGenerationSource
    {
        public const string BizTalk = "BizTalk";
        public const string IntegrationLandscape = "IntegrationLandscape";
        public const string NotGeneratedFilter = "None";

        public static bool IsKnownFilter(string? generationSource)
        {
            // A null, empty or blank value counts as known, and matching is ordinal and
            // case-sensitive, so "bizTalk" fails while "BizTalk" and "None" pass.
            return string.IsNullOrWhiteSpace(generationSource)
                || string.Equals(generationSource, BizTalk, StringComparison.Ordinal)
                || string.Equals(generationSource, IntegrationLandscape, StringComparison.Ordinal)
                || string.Equals(generationSource, NotGeneratedFilter, StringComparison.Ordinal);
        }
    }
}
